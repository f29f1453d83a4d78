/*
 * Sets a new switch's captions to On and Off after the base defaults. Unlike the content button
 * initializer, it checks no item type.
 */
using Microsoft.Windows.Design.Model;

namespace NationalInstruments.Controls.Design
{
    #pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
    #pragma warning disable CA1052
    internal class SwitchDefaultInitializer : DefaultInitializer
    {
        /// <summary>
        /// Without a type check it writes TrueContent and FalseContent on whatever item it is
        /// given. RegisterMetadata attaches it only to Switch.
        /// </summary>
        public override void InitializeDefaults(ModelItem item)
        {
            base.InitializeDefaults(item);
            item.Properties["TrueContent"].SetValue("On");
            item.Properties["FalseContent"].SetValue("Off");
        }
    }
    #pragma warning restore CA1052
    #pragma warning restore 1591
}
