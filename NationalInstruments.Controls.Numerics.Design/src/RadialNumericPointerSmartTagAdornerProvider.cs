/*
 * Builds the smart tags for radial pointer controls. It yields the base pointer tags first, then
 * wraparound and scale arc tags. It accepts only items that Service reports as being of the
 * RadialNumericPointer generic type.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provides a smart tag for <see cref="RadialNumericPointer{T}"/> derived controls.
    /// </summary>
    internal class RadialNumericPointerSmartTagAdornerProvider : NumericPointerSmartTagProvider
    {
        /// <summary>
        /// Construct a new <see cref="RadialNumericPointerSmartTagAdornerProvider"/>.
        /// </summary>
        public RadialNumericPointerSmartTagAdornerProvider()
        {
            // Defaults to the shared ModelFactoryModelService instance. The internal setter allows
            // it to be replaced, and the arc tag and the type check both use it.
            Service = ModelFactoryModelService.Instance;
        }

        internal IModelService Service { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Base tags come first, so the panel shows the six shared pointer tags before the
            // radial ones.
            foreach (var tag in base.GetSmartTags(item))
            {
                yield return tag;
            }

            yield return PropertySmartTagViewModelFactory.Create(item.Properties["AllowValueWraparound"]);
            // Unlike the other tags, the arc sweep view model takes Service along with the
            // ScaleArc property.
            yield return new ArcSweepSmartTagViewModel(Service, item.Properties["ScaleArc"]);
        }

        /// <inheritdoc />
        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.IsItemOfGenericType(Service, TypeConstants.RadialNumericPointer.TypeId);
        }
    }
}
