using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The form behind <see cref="AstMessageBox"/>: an icon, the message, an optional check box and a row of buttons,
    /// each closing the dialog with its own result.
    /// </summary>
    public class MessageBoxDialog : XtraForm
    {
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
        private readonly CheckBox checkBox = new CheckBox { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(12, 0, 0, 0), Visible = false };

        public MessageBoxDialog(string text, string caption, Image icon, string checkboxText)
        {
            Text = caption ?? Properties.Resources.UpdateServiceDialogTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 150);
            var message = new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(8), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(message);
            Controls.Add(new PictureBox { Image = icon, Dock = DockStyle.Left, Width = icon == null ? 0 : 56, SizeMode = PictureBoxSizeMode.CenterImage });
            Controls.Add(checkBox);
            Controls.Add(buttons);
            checkBox.Text = checkboxText;
            checkBox.Visible = checkboxText != null;
        }

        public bool CheckboxChecked => checkBox.Checked;

        /// <summary>
        /// Adds a button (buttons are added from the right) that closes the dialog with the given result.
        /// </summary>
        public void AddButton(string text, DialogResult result)
        {
            var button = new Button { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(80, 0) };
            buttons.Controls.Add(button);
            if (result == DialogResult.Cancel || result == DialogResult.No)
            {
                CancelButton = button;
            }
            else
            {
                AcceptButton = button;
            }
        }
    }
}
