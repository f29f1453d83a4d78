/*
 * Builds the smart tag list for NumericTextBox controls. The data type is resolved through the
 * model service first, and it decides whether the AllowUndefinedValues tag is included. The
 * provider applies only to items whose type matches the NumericTextBox generic definition.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// Provides a smart tag for <see cref="NumericTextBox{T}"/> derived controls.
    /// </summary>
    internal class NumericTextBoxSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Construct a new <see cref="NumericTextBoxSmartTagAdornerProvider"/>.
        /// </summary>
        public NumericTextBoxSmartTagAdornerProvider()
        {
            // Defaults to the shared ModelFactoryModelService instance. The internal setter lets
            // Service be replaced after construction. Both GetSmartTags and IsValidForModelItem
            // use whatever value Service holds when they are called.
            Service = ModelFactoryModelService.Instance;
        }

        internal IModelService Service { get; set; }

        /// <inheritdoc />
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            // Asks Service for the type argument assigned to the NumericTextBox definition for
            // this item's type. Because the method is an iterator, this runs only when enumeration
            // begins.
            var dataType = ModelPropertyExtensions.GetGenericTypeArgumentAssignment(TypeConstants.NumericTextBox.TypeId, item.ItemType, Service, item.Context);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["CoercionMode"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Interval"]);
            // Positional false here is startIsMaximumProperty, matching the pointer and
            // other text box providers.
            yield return new RangeSmartTagViewModel(item.Properties["Range"], false);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Value"]);
            // Offers AllowUndefinedValues only when NumericHelper reports that the resolved type
            // supports undefined values. As a result, the number of tags depends on the data type.
            if (NumericHelper.TypeSupportsUndefinedValues(dataType))
            {
                yield return PropertySmartTagViewModelFactory.Create(item.Properties["AllowUndefinedValues"]);
            }

            yield return PropertySmartTagViewModelFactory.Create(item.Properties["InteractionMode"]);
            yield return PropertySmartTagViewModelFactory.Create(item.Properties["ButtonsLocation"]);
        }

        /// <inheritdoc />
        protected override bool IsValidForModelItem(ModelItem item)
        {
            // Checks against the open NumericTextBox definition rather than a single closed type,
            // so the check does not depend on one element type.
            return item.IsItemOfGenericType(Service, TypeConstants.NumericTextBox.TypeId);
        }
    }
}
