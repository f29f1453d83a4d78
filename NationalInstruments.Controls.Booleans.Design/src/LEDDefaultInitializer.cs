/*
 * Gives a new LED its On and Off captions and a unique name when it is first placed.
 */
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using NationalInstruments.Controls.Design.Model;

namespace NationalInstruments.Controls.Design
{
#pragma warning disable 1591
    // disable missing documentation warning - docs provided in xml file.
#pragma warning disable CA1052
    internal class LedDefaultInitializer : DefaultInitializer
    {
        /// <summary>
        /// This overload receives the editing context but does not use it; every step works from
        /// the item alone.
        /// </summary>
        public override void InitializeDefaults(ModelItem item, EditingContext context)
        {
            base.InitializeDefaults(item);
            item.Properties["TrueContent"].SetValue("On");
            item.Properties["FalseContent"].SetValue("Off");
            // Asks the item's root for a name built from the prefix "led" that it reports as
            // unique, and assigns it to the item.
            item.Name = item.Root.GetUniqueName("led");
        }
    }
#pragma warning restore CA1052
#pragma warning restore 1591
}
