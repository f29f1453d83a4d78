/*
 * Shows a borderless splash form on its own STA thread while the update service loads.
 * ShowSplashScreen sets a static flag under a lock, then starts a thread that builds the form,
 * shows it and pumps messages every 100 ms until HideSplashScreen clears the flag, after which the
 * form is disposed. On load, the form fills its labels from resources and the presenter, then
 * centers itself on the screen that holds the center of the saved window bounds. Each Show must be
 * followed by Hide, because a second Show before Hide throws.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Xtra Scrollbar container
    /// </summary>
    internal class UsXtraScrollableControl : XtraScrollableControl
    {
        /// <summary>
        /// Create a new instance of UsXtraScrollableControl
        /// </summary>
        public UsXtraScrollableControl()
        {
            // Turning this off keeps the container from changing its scroll position on its own
            // when focus moves to a child control.
            this.AlwaysScrollActiveControlIntoView = false;
        }
    }

    /// <summary>
    /// Form to display while the Update Service is loading and initializing
    /// </summary>
    public class FrmSplashScreen : XtraForm
    {
        #region Member Fields
        /// <summary>
        /// UpdateServicePresenter
        /// </summary>
        private IUpdateServicePresenter presenter;

        /// <summary>
        /// Flag to indicate the splash screen is shown
        /// </summary>
        private static bool showDialog;

        /// <summary>
        /// Required design-time variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Object to syncronize between showing and hiding the splash screen.
        /// </summary>
        private static readonly object showSplashScreenLock = new object();

        private LabelControl lblCopyright;

        private LabelControl lblVersion;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the FrmSplashScreen class.
        /// </summary>
        private FrmSplashScreen()
        {
            this.InitializeComponent();
            // Fonts are set after InitializeComponent so they replace the designer fonts;
            // CreateFont picks a different face and adds 0.75 pt when the culture is Korean.
            this.lblVersion.Appearance.Font = ResourceUtils.CreateFont(7);
            this.lblCopyright.Appearance.Font = ResourceUtils.CreateFont(7);
        }

        /// <summary>
        /// Initializes a new instance of the FrmSplashScreen class.
        /// </summary>
        /// <param name="presenter">Update Service Presenter</param>
        private FrmSplashScreen(IUpdateServicePresenter presenter)
            : this()
        {
            // The Load handler dereferences the presenter, so a null presenter fails when the form
            // loads rather than here.
            this.presenter = presenter;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the splash screen.
        /// </summary>
        /// <param name="presenter">Update Service Presenter</param>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "HideSplashScreen", Justification = "The message is referring to a method name, so the spelling is correct.")]
        public static void ShowSplashScreen(IUpdateServicePresenter presenter)
        {
            // The lock makes the check and set one step, so two concurrent callers cannot both
            // start a splash thread; HideSplashScreen clears the flag without it.
            lock (showSplashScreenLock)
            {
                if (showDialog)
                {
                    throw new InvalidOperationException("The splash screen is already visible. You must call HideSplashScreen to hide the splash screen before attempting to show it again.");
                }
                else
                {
                    showDialog = true;
                }
            }

            // The form is created, shown and disposed on this thread only, and the DoEvents
            // polling loop stands in for Application.Run; hiding takes effect within about 100 ms
            // of HideSplashScreen.
            Thread thread = new Thread(() =>
                {
                    using (var form = new FrmSplashScreen(presenter))
                    {
                        form.Show();

                        while (showDialog)
                        {
                            UIUtils.ThreadSleep(100);
                            Application.DoEvents();
                        }
                    }
                });

            // WinForms controls need an STA thread. The cultures are copied so that resource
            // lookups and formatting on the new thread match the caller's.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Name = "Splash Screen UI STA Thread";
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Start();
        }

        /// <summary>
        /// Hides the splash screen.
        /// </summary>
        public static void HideSplashScreen()
        {
            // Only clears the flag; the splash thread sees it at its next poll and then disposes
            // the form, so ShowSplashScreen may be called again before the old form has closed.
            showDialog = false;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Load event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void FrmSplashScreen_Load(object sender, EventArgs e)
        {
            this.lblCopyright.Text = StringUtils.FormatLocal(Properties.Resources.Copyright, 2018);

            this.lblVersion.Text = this.presenter.Engine.Context.UpdateServiceVersionLong.ToString();

            Rectangle bounds;
            bool startupPositionSaved;
            this.presenter.GetWindowLayout(out bounds, out startupPositionSaved);
            // Example: bounds (100, 50, 800×600) give center (500, 350); on a 1920×1080 screen at
            // (0, 0), a 400×300 form goes to (760, 390). If no screen contains the center, the
            // location is left unchanged.
            Point center = new Point(bounds.X + (bounds.Size.Width / 2), bounds.Y + (bounds.Size.Height / 2));
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.Bounds.Contains(center))
                {
                    int x = (screen.Bounds.X + (screen.Bounds.Size.Width / 2)) - (this.Size.Width / 2);
                    int y = (screen.Bounds.Y + (screen.Bounds.Size.Height / 2)) - (this.Size.Height / 2);
                    this.Location = new Point(x, y);
                    break;
                }
            }
        }

        /// <summary>
        /// Paint event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void FrmSplashScreen_Paint(object sender, PaintEventArgs e)
        {
            // Stretches the splash image over the whole client area, drawing above the tiled
            // background image set by the designer.
            e.Graphics.DrawImage(Properties.Resources.SplashScreen, this.ClientRectangle);
        }
        #endregion

        #region Windows Designer Code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Value indicating if disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSplashScreen));
            this.lblCopyright = new DevExpress.XtraEditors.LabelControl();
            this.lblVersion = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // lblCopyright
            // 
            resources.ApplyResources(this.lblCopyright, "lblCopyright");
            this.lblCopyright.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("lblCopyright.Appearance.BackColor")));
            this.lblCopyright.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("lblCopyright.Appearance.ForeColor")));
            this.lblCopyright.Appearance.Options.UseBackColor = true;
            this.lblCopyright.Appearance.Options.UseForeColor = true;
            this.lblCopyright.Appearance.Options.UseTextOptions = true;
            this.lblCopyright.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblCopyright.Name = "lblCopyright";
            // 
            // lblVersion
            // 
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("lblVersion.Appearance.BackColor")));
            this.lblVersion.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("lblVersion.Appearance.ForeColor")));
            this.lblVersion.Appearance.Options.UseBackColor = true;
            this.lblVersion.Appearance.Options.UseForeColor = true;
            this.lblVersion.Name = "lblVersion";
            // 
            // FrmSplashScreen
            // 
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("FrmSplashScreen.Appearance.BackColor")));
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayoutStore = System.Windows.Forms.ImageLayout.Tile;
            this.BackgroundImageStore = global::TELRAVIK.UpdateService.UpdateView.Properties.Resources.SplashScreen;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblCopyright);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmSplashScreen";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FrmSplashScreen_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FrmSplashScreen_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
