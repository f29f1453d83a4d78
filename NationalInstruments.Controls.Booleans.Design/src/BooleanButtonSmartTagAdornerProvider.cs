/*
 * Supplies smart tags for the plain Boolean button: a single-entry style picker, click mode,
 * ContentVisibility, Content and Value. RegisterMetadata attaches it to BooleanButton as a
 * feature.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class BooleanButtonSmartTagAdornerProvider : SmartTagAdornerProvider
    {
        /// <summary>
        /// Gives five tags with the style picker first. It is the same list as the arrow button's
        /// provider without the Direction editor.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            return new[]
            {
                new StyleSmartTagViewModel(item, StandardStyles),
                new BooleanClickModeSmartTagViewModel(item),
                PropertySmartTagViewModelFactory.Create(item.Properties["ContentVisibility"]),
                new ContentSmartTagViewModel(item.Properties["Content"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"])
            };
        }

        /// <summary>
        /// Offers only one style, Round, keyed under BooleanButton. The property is protected and
        /// per instance, and each read yields new element instances.
        /// </summary>
        protected IEnumerable<ControlStyleElement> StandardStyles
        {
            get
            {
                yield return new ComponentResourceKeyStyleElement("Round", Design.PlatformTypes.BooleanButton, "RoundButton");
            }
        }

        /// <summary>
        /// Exact Type match, so an item whose ItemType is a type derived from BooleanButton is
        /// rejected.
        /// </summary>
        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.ItemType == PlatformTypes.BooleanButton;
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
