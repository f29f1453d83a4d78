/*
 * Creates each CategoryAttribute once, in a static initializer, and returns that same instance on
 * every read; the string given to each constructor is the category name the property grid shows.
 */
using System.ComponentModel;

namespace NationalInstruments.Controls.Design
{
    /// <summary>
    /// The property-grid categories the designer sorts the control properties into.
    /// </summary>
    internal static class PropertyEditorResources
    {
        public static CategoryAttribute CommonCategory { get; } = new CategoryAttribute("Common");

        public static CategoryAttribute BrushesCategory { get; } = new CategoryAttribute("Brushes");

        public static CategoryAttribute MiscellaneousCategory { get; } = new CategoryAttribute("Miscellaneous");

        public static CategoryAttribute TextCategory { get; } = new CategoryAttribute("Text");

        public static CategoryAttribute LayoutCategory { get; } = new CategoryAttribute("Layout");
    }
}
