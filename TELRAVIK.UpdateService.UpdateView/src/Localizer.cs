using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Assists with localization of controls.
    /// </summary>
    public static class Localizer
    {
        /// <summary>
        /// Resource manager for the resx file.
        /// </summary>
        private static ResourceManager manager = new ResourceManager("TELRAVIK.UpdateService.UpdateView.Properties.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Sets the text of a control to be localized based on the name of the control.
        /// </summary>
        /// <param name="control">Control to localize.</param>
        public static void Localize(Control control)
        {
            if (control == null)
            {
                return;
            }

            // The resource key is built from the control name. A control named okButton reads
            // "Control_okButton". With no such key, the designer text is kept.
            string localizedText = manager.GetString(StringUtils.FormatInvariant("Control_{0}", control.Name));
            if (localizedText != null)
            {
                control.Text = localizedText;

                // Handle special case for links.
                if (control.GetType() == typeof(LinkLabel))
                {
                    string linkText = manager.GetString(StringUtils.FormatInvariant("Control_{0}_Link", control.Name));
                    if (linkText != null)
                    {
                        ((LinkLabel)control).LinkArea = new LinkArea(localizedText.IndexOf("{0}", StringComparison.CurrentCulture), linkText.Length);
                        control.Text = StringUtils.FormatInvariant(localizedText, linkText);
                    }
                }
            }

            // Children are localized even when the parent has no resource entry.
            foreach (object childControl in control.Controls)
            {
                Localize((Control)childControl);
            }
        }
    }
}
