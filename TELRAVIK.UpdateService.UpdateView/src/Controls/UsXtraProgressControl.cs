using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TELRAVIK.UpdateService.UpdateView.Controls
{
    /// <summary>
    /// The progress shown in the main window while checking, downloading or installing: a text above a bar.
    /// </summary>
    public class UsXtraProgressControl : XtraUserControl
    {
        private readonly Label label = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = System.Drawing.ContentAlignment.BottomLeft };
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top, Height = 18, Style = ProgressBarStyle.Marquee };

        public UsXtraProgressControl()
        {
            Controls.Add(bar);
            Controls.Add(label);
        }

        public ProgressBarStyle ProgressStyle
        {
            get { return bar.Style; }
            set { bar.Style = value; }
        }

        public string ProgressText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }
    }
}
