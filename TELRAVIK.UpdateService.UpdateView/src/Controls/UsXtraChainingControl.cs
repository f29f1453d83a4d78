using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdateView.Controls
{
    /// <summary>
    /// An update chained to the shown one, in the description panel: its name as a link that opens its description.
    /// </summary>
    public class UsXtraChainingControl : XtraUserControl
    {
        private readonly LinkLabel title = new LinkLabel { Dock = DockStyle.Fill, AutoEllipsis = true };

        public UsXtraChainingControl()
        {
            Height = 20;
            Controls.Add(title);
            title.LinkClicked += (s, e) => OnButtonClick?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnButtonClick;

        public Update DisplayedUpdate { get; private set; }

        public void SetUpdate(Update update)
        {
            DisplayedUpdate = update;
            title.Text = update.DisplayName;
        }
    }
}
