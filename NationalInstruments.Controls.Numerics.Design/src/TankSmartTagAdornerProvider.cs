/*
 * Builds the smart tags for Tank controls. It yields the base pointer tags and then Orientation
 * and IsInverted. It accepts only items that Service reports as being of the Tank generic type.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provides a smart tag for <see cref="Tank{T}"/> derived controls.
    /// </summary>
    internal class TankSmartTagAdornerProvider : NumericPointerSmartTagProvider
    {
        /// <summary>
        /// Construct a new <see cref="TankSmartTagAdornerProvider"/>.
        /// </summary>
        public TankSmartTagAdornerProvider()
        {
            // Defaults to the shared ModelFactoryModelService instance. Only IsValidForModelItem
            // reads it, and the internal setter allows it to be replaced.
            Service = ModelFactoryModelService.Instance;
        }

        internal IModelService Service { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Base tags come first, so the six shared pointer tags appear before the tank-specific
            // ones.
            foreach (var tag in base.GetSmartTags(item))
            {
                yield return tag;
            }

            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Orientation"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["IsInverted"]);
        }

        /// <inheritdoc />
        protected override bool IsValidForModelItem(ModelItem item)
        {
            // Checks against the open Tank definition rather than one closed type.
            return item.IsItemOfGenericType(Service, TypeConstants.Tank.TypeId);
        }
    }
}
