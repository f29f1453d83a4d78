/*
 * Builds a fixed smart tag list for RadixNumericTextBox controls, including the radix base and
 * radix visibility. It applies only to items that Service reports as being of the
 * RadixNumericTextBox generic type.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provides a smart tag for <see cref="RadixNumericTextBox{T}"/> derived controls.
    /// </summary>
    internal class RadixNumericTextBoxSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Construct a new <see cref="RadixNumericTextBoxSmartTagAdornerProvider"/>.
        /// </summary>
        public RadixNumericTextBoxSmartTagAdornerProvider()
        {
            // Defaults to the shared ModelFactoryModelService instance. IsValidForModelItem reads
            // it, and the internal setter allows it to be replaced.
            Service = ModelFactoryModelService.Instance;
        }

        internal IModelService Service { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Returns an array rather than yielding, so all eight tags are built when the method
            // is called. The list is the same for every element type, because no undefined-values
            // check is made here.
            return new SmartTagViewModel[]
            {
                PropertySmartTagViewModelFactory.Create(item.Properties["CoercionMode"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Interval"]),
                new RangeSmartTagViewModel(item.Properties["Range"], startIsMaximumProperty: false),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["RadixBase"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["InteractionMode"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["ButtonsLocation"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["RadixVisibility"]),
            };
        }

        /// <inheritdoc />
        protected override bool IsValidForModelItem(ModelItem item)
        {
            // Checks against the open RadixNumericTextBox definition rather than one closed type.
            return item.IsItemOfGenericType(Service, TypeConstants.RadixNumericTextBox.TypeId);
        }
    }
}
