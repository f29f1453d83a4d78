/*
 * Supplies smart tags for the LED: a Round/Square style picker, click mode, the two state brushes
 * and Value. RegisterMetadata attaches this provider to LED as a feature, alongside the LED
 * default initializer.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class LedSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Gives five tags with no content editors, unlike the button providers. The two brush
        /// editors come before Value.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            return new[]
            {
                new StyleSmartTagViewModel(item, StandardStyles),
                new BooleanClickModeSmartTagViewModel(item),
                PropertySmartTagViewModelFactory.Create(item.Properties["TrueBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["FalseBrush"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"])
            };
        }

        /// <summary>
        /// Two style choices keyed under LED. The sequence is rebuilt each time it is read, so each
        /// StyleSmartTagViewModel gets its own element instances.
        /// </summary>
        private static IEnumerable<ControlStyleElement> StandardStyles
        {
            get
            {
                yield return new ComponentResourceKeyStyleElement("Round", Design.PlatformTypes.LED, "RoundLED");
                yield return new ComponentResourceKeyStyleElement("Square", Design.PlatformTypes.LED, "SquareLED");
            }
        }

        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.IsItemOfType(TypeConstants.BooleanContentButton.TypeId);
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
