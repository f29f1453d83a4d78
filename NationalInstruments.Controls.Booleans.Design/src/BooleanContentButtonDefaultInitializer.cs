/*
 * Seeds the true and false caption properties of a new content button after the base defaults run.
 */
using Microsoft.Windows.Design.Model;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class BooleanContentButtonDefaultInitializer : DefaultInitializer
    {
        public override void InitializeDefaults(ModelItem item)
        {
            base.InitializeDefaults(item);
            // The captions are written only when ItemType is exactly BooleanContentButton. Any
            // other item, including one of a derived type, gets only the base defaults.
            if (item.ItemType == PlatformTypes.BooleanContentButton)
            {
                item.Properties["TrueContent"].SetValue("True");
                item.Properties["FalseContent"].SetValue("False");       
            }
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
