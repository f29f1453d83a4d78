/*
 * Gives a newly created plain or arrow button its default Content text after the base defaults are
 * applied.
 */
using Microsoft.Windows.Design.Model;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class BooleanButtonDefaultInitializer : DefaultInitializer
    {
        public override void InitializeDefaults(ModelItem item)
        {
            base.InitializeDefaults(item);
            // This is exact Type equality, so Content is set only when ItemType is one of these
            // two types. For any other item this initializer is handed, only the base defaults
            // apply.
            if (item.ItemType == PlatformTypes.BooleanButton || item.ItemType == PlatformTypes.ArrowButton)
            {
                item.Properties["Content"].SetValue("Button");       
            }
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
