/*
 * Extends the content button's smart tags for the switch by adding a style picker in front and an
 * Orientation editor at the end. It also replaces the inherited type check with one for Switch.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class SwitchSmartTagAdornerProvider : BooleanContentButtonSmartTagAdornerProvider
    {
        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.IsItemOfType(TypeConstants.Switch.TypeId);
        }

        /// <summary>
        /// This is an iterator, so nothing is built until the caller enumerates. It yields the
        /// style picker, then the seven inherited tags in their order, then Orientation, nine tags
        /// in all.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            yield return new StyleSmartTagViewModel(item, StandardStyles);
            foreach (var parent in base.GetSmartTags(item))
            {
                yield return parent;
            }

            yield return PropertySmartTagViewModelFactory.Create(item.Properties["Orientation"]);            
        }

        /// <summary>
        /// Round and Slider styles keyed under Switch. The property is protected and per instance,
        /// and each read yields new elements.
        /// </summary>
        protected IEnumerable<ControlStyleElement> StandardStyles
        {
            get
            {
                yield return new ComponentResourceKeyStyleElement("Round", Design.PlatformTypes.Switch, "RoundSwitch");
                yield return new ComponentResourceKeyStyleElement("Slider", Design.PlatformTypes.Switch, "SliderSwitch");
            }
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
