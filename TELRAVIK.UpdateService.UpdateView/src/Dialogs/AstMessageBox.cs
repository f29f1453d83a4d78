using System.Drawing;
using System.Media;
using System.Windows.Forms;
using Resources = TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    public enum AstMessageBoxIcon
    {
        None,
        Error,
        Warning
    }

    public enum AstMessageBoxButtons
    {
        OK,
        OKCancel,
        YesNo,
        /// <summary>View the incompatibilities (Yes) or proceed with the download (No).</summary>
        ViewIncompatibilitiesProceedWithDownload,
        /// <summary>View the incompatibilities (Yes) or proceed with the installation (No).</summary>
        ViewIncompatibilitiesProceedWithInstallation
    }

    /// <summary>
    /// The update service's message box: a message with an icon, a set of buttons and an optional check box.
    /// </summary>
    public static class AstMessageBox
    {
        /// <summary>
        /// Shows the message modally and returns the button pressed with the state of the check box.
        /// </summary>
        /// <param name="text">Message.</param>
        /// <param name="caption">Window title; the update service name when null.</param>
        /// <param name="icon">Icon beside the message.</param>
        /// <param name="buttons">Buttons to offer.</param>
        /// <param name="owner">Owner window, or none.</param>
        /// <param name="details">Further text, shown below the message.</param>
        /// <param name="helpUrl">A link shown below the message.</param>
        /// <param name="topMost">Keep the box above other windows.</param>
        /// <param name="showInTaskbar">Show the box in the taskbar.</param>
        /// <param name="centerScreen">Center on the screen rather than on the owner.</param>
        /// <param name="playSound">Play the system sound of the icon.</param>
        /// <param name="checkboxText">Text of a check box, or no check box when null.</param>
        public static AstDialogResult Show(string text, string caption = null, AstMessageBoxIcon icon = AstMessageBoxIcon.None,
            AstMessageBoxButtons buttons = AstMessageBoxButtons.OK, IWin32Window owner = null, string details = null, string helpUrl = null,
            bool topMost = false, bool showInTaskbar = false, bool centerScreen = false, bool playSound = false, string checkboxText = null)
        {
            string message = string.Join("\n\n", new[] { text, details, helpUrl }).Trim();
            Image image = icon == AstMessageBoxIcon.Error ? SystemIcons.Error.ToBitmap() : icon == AstMessageBoxIcon.Warning ? SystemIcons.Warning.ToBitmap() : null;
            using (var dialog = new MessageBoxDialog(message, caption, image, checkboxText))
            {
                dialog.TopMost = topMost;
                dialog.ShowInTaskbar = showInTaskbar;
                dialog.StartPosition = centerScreen || owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                switch (buttons)
                {
                    case AstMessageBoxButtons.OK:
                        dialog.AddButton(Resources.Button_OK, DialogResult.OK);
                        break;
                    case AstMessageBoxButtons.OKCancel:
                        dialog.AddButton(Resources.Button_Cancel, DialogResult.Cancel);
                        dialog.AddButton(Resources.Button_OK, DialogResult.OK);
                        break;
                    case AstMessageBoxButtons.YesNo:
                        dialog.AddButton(Resources.Button_No, DialogResult.No);
                        dialog.AddButton(Resources.Button_Yes, DialogResult.Yes);
                        break;
                    case AstMessageBoxButtons.ViewIncompatibilitiesProceedWithDownload:
                        dialog.AddButton(Resources.Button_ProceedWithDownload, DialogResult.No);
                        dialog.AddButton(Resources.Button_ViewIncompatibilities, DialogResult.Yes);
                        break;
                    case AstMessageBoxButtons.ViewIncompatibilitiesProceedWithInstallation:
                        dialog.AddButton(Resources.Button_ProceedWithInstallation, DialogResult.No);
                        dialog.AddButton(Resources.Button_ViewIncompatibilities, DialogResult.Yes);
                        break;
                }

                if (playSound)
                {
                    (icon == AstMessageBoxIcon.Error ? SystemSounds.Hand : SystemSounds.Exclamation).Play();
                }

                DialogResult result = dialog.ShowDialog(owner);
                return new AstDialogResult { Result = result, CheckboxChecked = dialog.CheckboxChecked };
            }
        }
    }
}
