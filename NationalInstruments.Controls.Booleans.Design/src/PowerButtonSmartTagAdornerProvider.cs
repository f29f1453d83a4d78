/*
 * Supplies the power button's smart tags: click mode, the two state brushes and Value, with no
 * style picker or content editors.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class PowerButtonSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Returns a new four-element array on each call. Property names are matched by string, so
        /// they must equal the control's property names.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            return new SmartTagViewModel[] 
            { 
                new BooleanClickModeSmartTagViewModel(item),
                PropertySmartTagViewModelFactory.Create(item.Properties["TrueBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["FalseBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"])
            };
        }     

        /// <summary>
        /// Accepts items through their type identifier rather than an exact ItemType comparison.
        /// </summary>
        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.IsItemOfType(TypeConstants.PowerButton.TypeId);
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
