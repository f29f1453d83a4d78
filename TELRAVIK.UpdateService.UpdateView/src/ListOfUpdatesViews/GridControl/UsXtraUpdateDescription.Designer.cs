namespace TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl
{
    partial class UsXtraUpdateDescription
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsXtraUpdateDescription));
            this.noUpdateSelectedLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.usXtraScrollableControl = new UsXtraScrollableControl();
            this.customizeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.notificationsGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.chainedUpdatesGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.hyperlinkControl = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.doNotShowCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.noUpdatesDownloadSoftwareHyperlinkControl = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.hyperlinkDescriptionLabelControl = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.descriptionLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.duplicatedLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.alreadyIncludedLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.titleLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.usXtraScrollableControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.customizeCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationsGroupControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chainedUpdatesGroupControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.doNotShowCheckEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // noUpdateSelectedLabelControl
            // 
            this.noUpdateSelectedLabelControl.Appearance.Options.UseTextOptions = true;
            this.noUpdateSelectedLabelControl.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.noUpdateSelectedLabelControl.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            resources.ApplyResources(this.noUpdateSelectedLabelControl, "noUpdateSelectedLabelControl");
            this.noUpdateSelectedLabelControl.Name = "noUpdateSelectedLabelControl";
            // 
            // usXtraScrollableControl
            // 
            this.usXtraScrollableControl.AlwaysScrollActiveControlIntoView = false;
            this.usXtraScrollableControl.Controls.Add(this.customizeCheckEdit);
            this.usXtraScrollableControl.Controls.Add(this.notificationsGroupControl);
            this.usXtraScrollableControl.Controls.Add(this.chainedUpdatesGroupControl);
            this.usXtraScrollableControl.Controls.Add(this.hyperlinkControl);
            this.usXtraScrollableControl.Controls.Add(this.doNotShowCheckEdit);
            this.usXtraScrollableControl.Controls.Add(this.noUpdatesDownloadSoftwareHyperlinkControl);
            this.usXtraScrollableControl.Controls.Add(this.hyperlinkDescriptionLabelControl);
            this.usXtraScrollableControl.Controls.Add(this.descriptionLabelControl);
            this.usXtraScrollableControl.Controls.Add(this.duplicatedLabelControl);
            this.usXtraScrollableControl.Controls.Add(this.alreadyIncludedLabelControl);
            this.usXtraScrollableControl.Controls.Add(this.titleLabelControl);
            resources.ApplyResources(this.usXtraScrollableControl, "usXtraScrollableControl");
            this.usXtraScrollableControl.Name = "usXtraScrollableControl";
            this.usXtraScrollableControl.Resize += new System.EventHandler(this.usXtraScrollableControl_Resize);
            // 
            // customizeCheckEdit
            // 
            resources.ApplyResources(this.customizeCheckEdit, "customizeCheckEdit");
            this.customizeCheckEdit.Name = "customizeCheckEdit";
            this.customizeCheckEdit.Properties.Caption = resources.GetString("customizeCheckEdit.Properties.Caption");
            this.customizeCheckEdit.CheckedChanged += new System.EventHandler(this.customizeCheckEdit_CheckedChanged);
            // 
            // notificationsGroupControl
            // 
            resources.ApplyResources(this.notificationsGroupControl, "notificationsGroupControl");
            this.notificationsGroupControl.Name = "notificationsGroupControl";
            this.notificationsGroupControl.ShowCaption = false;
            // 
            // chainedUpdatesGroupControl
            // 
            this.chainedUpdatesGroupControl.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("chainedUpdatesGroupControl.Appearance.BackColor")));
            this.chainedUpdatesGroupControl.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this.chainedUpdatesGroupControl, "chainedUpdatesGroupControl");
            this.chainedUpdatesGroupControl.Name = "chainedUpdatesGroupControl";
            // 
            // hyperlinkControl
            // 
            this.hyperlinkControl.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.hyperlinkControl, "hyperlinkControl");
            this.hyperlinkControl.Name = "hyperlinkControl";
            this.hyperlinkControl.UseMnemonic = false;
            this.hyperlinkControl.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.hyperlinkControl_ClickHyperlink);
            // 
            // doNotShowCheckEdit
            // 
            this.doNotShowCheckEdit.AutoSizeInLayoutControl = true;
            resources.ApplyResources(this.doNotShowCheckEdit, "doNotShowCheckEdit");
            this.doNotShowCheckEdit.Name = "doNotShowCheckEdit";
            this.doNotShowCheckEdit.Properties.Caption = resources.GetString("doNotShowCheckEdit.Properties.Caption");
            this.doNotShowCheckEdit.CheckedChanged += new System.EventHandler(this.doNotShowCheckEdit_CheckedChanged);
            // 
            // noUpdatesDownloadSoftwareHyperlinkControl
            // 
            this.noUpdatesDownloadSoftwareHyperlinkControl.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.noUpdatesDownloadSoftwareHyperlinkControl, "noUpdatesDownloadSoftwareHyperlinkControl");
            this.noUpdatesDownloadSoftwareHyperlinkControl.Name = "noUpdatesDownloadSoftwareHyperlinkControl";
            this.noUpdatesDownloadSoftwareHyperlinkControl.UseMnemonic = false;
            this.noUpdatesDownloadSoftwareHyperlinkControl.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.noUpdatesDownloadSoftwareHyperlinkControl_ClickHyperlink);
            // 
            // hyperlinkDescriptionLabelControl
            // 
            resources.ApplyResources(this.hyperlinkDescriptionLabelControl, "hyperlinkDescriptionLabelControl");
            this.hyperlinkDescriptionLabelControl.Cursor = System.Windows.Forms.Cursors.Default;
            this.hyperlinkDescriptionLabelControl.Name = "hyperlinkDescriptionLabelControl";
            this.hyperlinkDescriptionLabelControl.UseMnemonic = false;
            this.hyperlinkDescriptionLabelControl.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.hyperlinkDescriptionLabelControl_HyperlinkClick);
            // 
            // descriptionLabelControl
            // 
            resources.ApplyResources(this.descriptionLabelControl, "descriptionLabelControl");
            this.descriptionLabelControl.Name = "descriptionLabelControl";
            this.descriptionLabelControl.UseMnemonic = false;
            // 
            // duplicatedLabelControl
            // 
            this.duplicatedLabelControl.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("duplicatedLabelControl.Appearance.ForeColor")));
            this.duplicatedLabelControl.Appearance.Options.UseForeColor = true;
            resources.ApplyResources(this.duplicatedLabelControl, "duplicatedLabelControl");
            this.duplicatedLabelControl.Name = "duplicatedLabelControl";
            this.duplicatedLabelControl.UseMnemonic = false;
            // 
            // alreadyIncludedLabelControl
            // 
            this.alreadyIncludedLabelControl.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("alreadyIncludedLabelControl.Appearance.ForeColor")));
            this.alreadyIncludedLabelControl.Appearance.Options.UseForeColor = true;
            resources.ApplyResources(this.alreadyIncludedLabelControl, "alreadyIncludedLabelControl");
            this.alreadyIncludedLabelControl.Name = "alreadyIncludedLabelControl";
            this.alreadyIncludedLabelControl.UseMnemonic = false;
            // 
            // titleLabelControl
            // 
            resources.ApplyResources(this.titleLabelControl, "titleLabelControl");
            this.titleLabelControl.Name = "titleLabelControl";
            this.titleLabelControl.UseMnemonic = false;
            // 
            // UsXtraUpdateDescription
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.usXtraScrollableControl);
            this.Controls.Add(this.noUpdateSelectedLabelControl);
            this.Name = "UsXtraUpdateDescription";
            this.usXtraScrollableControl.ResumeLayout(false);
            this.usXtraScrollableControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.customizeCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationsGroupControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chainedUpdatesGroupControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.doNotShowCheckEdit.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl noUpdatesDownloadSoftwareHyperlinkControl;
        private DevExpress.XtraEditors.LabelControl descriptionLabelControl;
        private DevExpress.XtraEditors.LabelControl titleLabelControl;
        private DevExpress.XtraEditors.GroupControl chainedUpdatesGroupControl;
        private DevExpress.XtraEditors.GroupControl notificationsGroupControl;
        private DevExpress.XtraEditors.LabelControl alreadyIncludedLabelControl;
        private UsXtraScrollableControl usXtraScrollableControl;
        private DevExpress.XtraEditors.LabelControl noUpdateSelectedLabelControl;
        private DevExpress.XtraEditors.CheckEdit customizeCheckEdit;
        private DevExpress.XtraEditors.CheckEdit doNotShowCheckEdit;
        private DevExpress.XtraEditors.LabelControl duplicatedLabelControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkDescriptionLabelControl;
    }
}
