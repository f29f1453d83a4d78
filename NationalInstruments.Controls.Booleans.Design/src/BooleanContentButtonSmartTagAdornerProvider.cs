/*
 * Supplies smart tags for the content button, whose true and false states each have their own
 * content and brush; it has no style picker. SwitchSmartTagAdornerProvider derives from this class
 * and reuses its tag list.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class BooleanContentButtonSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Gives seven tags: click mode, ContentVisibility, a content editor for each state, a
        /// brush editor for each state, then Value. The switch provider yields this exact sequence
        /// inside its own, so reordering or adding here changes the switch's tags too.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            return new[]
            {
                new BooleanClickModeSmartTagViewModel(item),
                PropertySmartTagViewModelFactory.Create(item.Properties["ContentVisibility"]),
                new ContentSmartTagViewModel(item.Properties["TrueContent"]),
                new ContentSmartTagViewModel(item.Properties["FalseContent"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["TrueBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["FalseBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"])
            };
        }

        /// <summary>
        /// Exact Type match. A subclass replaces it, as the switch provider does with its own type
        /// check.
        /// </summary>
        protected override bool IsValidForModelItem(ModelItem item) => item.ItemType == PlatformTypes.BooleanContentButton;
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591    
}
