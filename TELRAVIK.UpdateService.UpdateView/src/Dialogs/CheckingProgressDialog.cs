using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The progress of a check for updates over the main window (second and later checks); Cancel closes it with
    /// <see cref="DialogResult.Cancel"/>.
    /// </summary>
    public class CheckingProgressDialog : XtraForm
    {
        private readonly Label progressLabel = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.BottomLeft };
        private readonly Label additionalLabel = new Label { Dock = DockStyle.Fill, ForeColor = Color.DarkRed };

        public CheckingProgressDialog()
        {
            Text = Properties.Resources.UpdateServiceDialogTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(380, 130);
            Padding = new Padding(10);
            var cancel = new Button { Text = Properties.Resources.Button_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            buttons.Controls.Add(cancel);
            CancelButton = cancel;
            Controls.Add(additionalLabel);
            Controls.Add(new ProgressBar { Dock = DockStyle.Top, Height = 18, Style = ProgressBarStyle.Marquee });
            Controls.Add(progressLabel);
            Controls.Add(buttons);
            // The dialog is shown modeless: the button's result alone does not close it.
            cancel.Click += (s, e) => Close();
        }

        public void SetProgressText(ProgressStatus status, string text)
        {
            progressLabel.Text = text;
        }

        public void SetAdditionalStatus(string text)
        {
            additionalLabel.Text = text;
        }
    }
}
