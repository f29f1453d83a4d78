using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// Told when the update server answers slowly: OK keeps waiting, Cancel closes the update service.
    /// </summary>
    public class PipelineTimeoutDialog : XtraForm
    {
        public PipelineTimeoutDialog()
        {
            Text = Properties.Resources.UpdateServiceDialogTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(380, 110);
            Padding = new Padding(10);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = Properties.Resources.Button_Cancel, DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = Properties.Resources.Button_OK, DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(new Label { Text = Properties.Resources.QueryTimeoutCancelable, Dock = DockStyle.Fill });
            Controls.Add(buttons);
            // Shown modeless: a button sets the result and closes the dialog.
            cancel.Click += (s, e) => Close();
            ok.Click += (s, e) => Close();
        }
    }
}
