/*
 * Builds a fixed smart tag list for TimeStampTextBox controls, including DisplayKind. It applies
 * only to items that Service reports as being of the TimeStampTextBox generic type.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provides a smart tag for <see cref="TimeStampTextBox{T}"/> derived controls.
    /// </summary>
    internal class TimeStampTextBoxSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Construct a new <see cref="TimeStampTextBoxSmartTagAdornerProvider"/>.
        /// </summary>
        public TimeStampTextBoxSmartTagAdornerProvider()
        {
            // Defaults to the shared ModelFactoryModelService instance. The internal setter allows
            // it to be replaced.
            Service = ModelFactoryModelService.Instance;
        }

        /// <summary>
        /// IsValidForModelItem reads this property. GetSmartTags does not use it.
        /// </summary>
        internal IModelService Service { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Returns an array, so all seven tags are built when the method is called. It has the
            // same Range view model and the same order as the radix text box, but uses DisplayKind
            // in place of the radix tags.
            return new SmartTagViewModel[]
            {
                PropertySmartTagViewModelFactory.Create(item.Properties["CoercionMode"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Interval"]),
                new RangeSmartTagViewModel(item.Properties["Range"], startIsMaximumProperty: false),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["DisplayKind"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["InteractionMode"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["ButtonsLocation"]),
            };
        }

        /// <inheritdoc />
        protected override bool IsValidForModelItem(ModelItem item)
        {
            // Checks against the open TimeStampTextBox definition, so either closed timestamp type
            // passes.
            return item.IsItemOfGenericType(Service, TypeConstants.TimeStampTextBox.TypeId);
        }
    }
}
