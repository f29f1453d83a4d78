/*
 * Lists the display names of the given updates under a message, with OK and Cancel at the bottom,
 * and leaves the answer in DialogResult. The buttons' DialogResult values close the dialog when it
 * is shown modally, and AcceptButton and CancelButton map Enter and Escape to OK and Cancel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// Lists the updates that a selection also selects or deselects; OK accepts, Cancel keeps the selection as it was.
    /// </summary>
    public class RequiredUpdatesDialog : XtraForm
    {
        public RequiredUpdatesDialog(string message, string title, IEnumerable<Update> updates)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 240);
            Padding = new Padding(10);
            var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            // The sequence is enumerated once and only the names are kept, so the dialog holds no
            // reference to the updates; the cast to object fits Items.AddRange.
            list.Items.AddRange(updates.Select(u => (object)u.DisplayName).ToArray());
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = Properties.Resources.Button_Cancel, DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = Properties.Resources.Button_OK, DialogResult = DialogResult.OK };
            // With right-to-left flow the first-added Cancel sits at the right edge and OK to its
            // left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;
            // The Fill list is added first so that it takes only the space left by the Top label
            // and the Bottom buttons.
            Controls.Add(list);
            Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 40 });
            Controls.Add(buttons);
        }
    }
}
