using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;
using Resources = TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The update service's name, version and copyright, and when updates were last checked for and installed.
    /// </summary>
    public class UpdateServiceAboutBox : XtraForm
    {
        private readonly Label dates = new Label { Dock = DockStyle.Fill };

        public UpdateServiceAboutBox(IContext context)
        {
            Text = Resources.About_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 170);
            Padding = new Padding(10);
            // One OK button serves as both accept and cancel button, so Enter and Escape both
            // close the box with OK.
            var ok = new Button { Text = Resources.Button_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            buttons.Controls.Add(ok);
            AcceptButton = CancelButton = ok;
            Controls.Add(dates);
            Controls.Add(new Label
            {
                Dock = DockStyle.Top,
                Height = 70,
                Text = Resources.UpdateServiceDialogTitle + Environment.NewLine + StringUtils.FormatLocal(Resources.About_Version, context.UpdateServiceVersionLong)
                    + Environment.NewLine + StringUtils.FormatLocal(Resources.Copyright, 2018)
            });
            Controls.Add(buttons);
            // Reading the properties in Load means they are taken at show time rather than at
            // construction.
            Load += (s, e) => dates.Text = StringUtils.FormatLocal(Resources.About_LastCheck, DateText(LastCheckDate))
                + Environment.NewLine + StringUtils.FormatLocal(Resources.About_LastInstall, DateText(LastInstallDate));
        }

        /// <summary>
        /// When updates were last checked for.
        /// </summary>
        public DateTime LastCheckDate { get; set; }

        /// <summary>
        /// When updates were last installed.
        /// </summary>
        public DateTime LastInstallDate { get; set; }

        /// <summary>
        /// Any date other than MinValue is formatted with the "g" pattern, the current culture's
        /// short date followed by its short time.
        /// </summary>
        private static string DateText(DateTime date) => date == DateTime.MinValue ? Resources.About_Never : date.ToString("g");
    }
}
