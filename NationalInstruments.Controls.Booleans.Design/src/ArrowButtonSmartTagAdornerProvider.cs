/*
 * Supplies the design-time smart tags for arrow buttons. These are a style picker with two
 * resource-keyed looks, the click-mode editor, and editors for Direction, ContentVisibility,
 * Content and Value. RegisterMetadata attaches this provider to ArrowButton as a feature.
 */
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.ViewModels;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    [System.Diagnostics.CodeAnalysis.SuppressMessage("NationalInstruments.MeasurementStudio.Libraries", "LRT007:InternalTypesAreInInternalNamespace", Justification = "TODO")]
    internal class ArrowButtonSmartTagAdornerProvider : SmartTagAdornerProvider
    {    
        /// <summary>
        /// Builds a fresh array on each call, and the array order is the order the caller receives:
        /// the style picker first and Value last. Property names are looked up by string, so
        /// renaming a control property needs the matching string changed here.
        /// </summary>
        protected override IEnumerable<SmartTagViewModel> GetSmartTags(ModelItem item)
        {
            return new[]
            {
                new StyleSmartTagViewModel(item, StandardStyles),
                new BooleanClickModeSmartTagViewModel(item),
                PropertySmartTagViewModelFactory.Create(item.Properties["Direction"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["ContentVisibility"]),
                new ContentSmartTagViewModel(item.Properties["Content"]),
                PropertySmartTagViewModelFactory.Create(item.Properties["Value"])
            };
        }

        /// <summary>
        /// Yields two style choices, each pairing a display label with a resource key under
        /// ArrowButton. A new sequence of elements is produced every time it is enumerated.
        /// </summary>
        private static IEnumerable<ControlStyleElement> StandardStyles
        {
            get
            {
                yield return new ComponentResourceKeyStyleElement("Direction", Design.PlatformTypes.ArrowButton, "DirectionButton");
                yield return new ComponentResourceKeyStyleElement("Triangle", Design.PlatformTypes.ArrowButton, "TriangleButton");
            }
        }

        /// <summary>
        /// Accepts items through a type-identifier check rather than by comparing ItemType as the
        /// plain button provider does.
        /// </summary>
        protected override bool IsValidForModelItem(ModelItem item)
        {
            return item.IsItemOfType(TypeConstants.ArrowButton.TypeId);
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
