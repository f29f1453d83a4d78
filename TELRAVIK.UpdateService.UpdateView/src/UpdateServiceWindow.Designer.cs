namespace TELRAVIK.UpdateService.UpdateView
{
    partial class UpdateServiceWindow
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateServiceWindow));
            this.savePDFDialog = new System.Windows.Forms.SaveFileDialog();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.dxNotificationHyperlinkControl = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.dxNotificationLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.usXtraProgressControl = new TELRAVIK.UpdateService.UpdateView.Controls.UsXtraProgressControl();
            this.usXtraGridPage = new TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl.UsXtraGridPage();
            this.dxNotificationButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.usXtraGridPageLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.usXtraProgressLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxNotificationLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxNotificationButton1LayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxNotificationHyperlinkLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControl2 = new DevExpress.XtraLayout.LayoutControl();
            this.startOverButton = new DevExpress.XtraEditors.SimpleButton();
            this.openButton = new DevExpress.XtraEditors.SimpleButton();
            this.resumeButton = new DevExpress.XtraEditors.SimpleButton();
            this.pauseButton = new DevExpress.XtraEditors.SimpleButton();
            this.installButton = new DevExpress.XtraEditors.SimpleButton();
            this.selectedItemStatusLabel = new DevExpress.XtraEditors.LabelControl();
            this.layoutControlGroup2 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.dxCancelButtonLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxOpenDirectoryLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxResumeButtonLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxPauseButtonLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxInstallButtonLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.dxStatusLabelLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.barManager1 = new DevExpress.XtraBars.BarManager();
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.fileBarSubItem = new DevExpress.XtraBars.BarSubItem();
            this.checkForUpdatesBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.preferencesBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.exitBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.editBarSubItem = new DevExpress.XtraBars.BarSubItem();
            this.exportListBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.selectAllCriticalBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.selectNoneBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.showHiddenUpdatesBarCheckItem = new DevExpress.XtraBars.BarCheckItem();
            this.helpBarSubItem = new DevExpress.XtraBars.BarSubItem();
            this.helpContentsBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.privacyPolicyBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.aboutBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.driversAndUpdatesBarButtonItem = new DevExpress.XtraBars.BarButtonItem();
            this.barAndDockingController1 = new DevExpress.XtraBars.BarAndDockingController();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.pipelineTimer = new System.Windows.Forms.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.usXtraGridPageLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.usXtraProgressLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationButton1LayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationHyperlinkLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl2)).BeginInit();
            this.layoutControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxCancelButtonLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxOpenDirectoryLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxResumeButtonLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxPauseButtonLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxInstallButtonLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxStatusLabelLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            this.SuspendLayout();
            // 
            // savePDFDialog
            // 
            resources.ApplyResources(this.savePDFDialog, "savePDFDialog");
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.layoutControl1);
            resources.ApplyResources(this.panelControl1, "panelControl1");
            this.panelControl1.Name = "panelControl1";
            // 
            // layoutControl1
            // 
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Controls.Add(this.dxNotificationHyperlinkControl);
            this.layoutControl1.Controls.Add(this.dxNotificationLabelControl);
            this.layoutControl1.Controls.Add(this.usXtraProgressControl);
            this.layoutControl1.Controls.Add(this.usXtraGridPage);
            this.layoutControl1.Controls.Add(this.dxNotificationButton1);
            resources.ApplyResources(this.layoutControl1, "layoutControl1");
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            // 
            // dxNotificationHyperlinkControl
            // 
            resources.ApplyResources(this.dxNotificationHyperlinkControl, "dxNotificationHyperlinkControl");
            this.dxNotificationHyperlinkControl.Name = "dxNotificationHyperlinkControl";
            this.dxNotificationHyperlinkControl.StyleController = this.layoutControl1;
            this.dxNotificationHyperlinkControl.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.dxNotificationHyperlinkControl_ClickHyperlink);
            // 
            // dxNotificationLabelControl
            // 
            this.dxNotificationLabelControl.AllowHtmlString = true;
            this.dxNotificationLabelControl.Appearance.Image = global::TELRAVIK.UpdateService.UpdateView.Properties.Resources.WarningIcon;
            this.dxNotificationLabelControl.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            resources.ApplyResources(this.dxNotificationLabelControl, "dxNotificationLabelControl");
            this.dxNotificationLabelControl.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.dxNotificationLabelControl.Name = "dxNotificationLabelControl";
            this.dxNotificationLabelControl.StyleController = this.layoutControl1;
            // 
            // usXtraProgressControl
            // 
            resources.ApplyResources(this.usXtraProgressControl, "usXtraProgressControl");
            this.usXtraProgressControl.Name = "usXtraProgressControl";
            this.usXtraProgressControl.ProgressStyle = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.usXtraProgressControl.ProgressText = "[PROGRESS_TEXT]";
            // 
            // usXtraGridPage
            // 
            this.usXtraGridPage.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("usXtraGridPage.Appearance.BackColor")));
            this.usXtraGridPage.Appearance.Options.UseBackColor = true;
            this.usXtraGridPage.ListOfUpdatesVisible = true;
            resources.ApplyResources(this.usXtraGridPage, "usXtraGridPage");
            this.usXtraGridPage.Name = "usXtraGridPage";
            this.usXtraGridPage.Presenter = null;
            this.usXtraGridPage.ShowingAllUpdates = false;
            // 
            // dxNotificationButton1
            // 
            resources.ApplyResources(this.dxNotificationButton1, "dxNotificationButton1");
            this.dxNotificationButton1.Name = "dxNotificationButton1";
            this.dxNotificationButton1.StyleController = this.layoutControl1;
            // 
            // layoutControlGroup1
            // 
            resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.usXtraGridPageLayoutControlItem,
            this.usXtraProgressLayoutControlItem,
            this.dxNotificationLayoutControlGroup});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 2);
            this.layoutControlGroup1.Size = new System.Drawing.Size(684, 434);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // usXtraGridPageLayoutControlItem
            // 
            this.usXtraGridPageLayoutControlItem.Control = this.usXtraGridPage;
            resources.ApplyResources(this.usXtraGridPageLayoutControlItem, "usXtraGridPageLayoutControlItem");
            this.usXtraGridPageLayoutControlItem.Location = new System.Drawing.Point(0, 145);
            this.usXtraGridPageLayoutControlItem.Name = "usXtraGridPageLayoutControlItem";
            this.usXtraGridPageLayoutControlItem.Size = new System.Drawing.Size(676, 283);
            this.usXtraGridPageLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.usXtraGridPageLayoutControlItem.TextToControlDistance = 0;
            this.usXtraGridPageLayoutControlItem.TextVisible = false;
            // 
            // usXtraProgressLayoutControlItem
            // 
            this.usXtraProgressLayoutControlItem.Control = this.usXtraProgressControl;
            resources.ApplyResources(this.usXtraProgressLayoutControlItem, "usXtraProgressLayoutControlItem");
            this.usXtraProgressLayoutControlItem.Location = new System.Drawing.Point(0, 55);
            this.usXtraProgressLayoutControlItem.Name = "usXtraProgressLayoutControlItem";
            this.usXtraProgressLayoutControlItem.Size = new System.Drawing.Size(676, 90);
            this.usXtraProgressLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.usXtraProgressLayoutControlItem.TextToControlDistance = 0;
            this.usXtraProgressLayoutControlItem.TextVisible = false;
            // 
            // dxNotificationLayoutControlGroup
            // 
            this.dxNotificationLayoutControlGroup.BackgroundImage = global::TELRAVIK.UpdateService.UpdateView.Properties.Resources.blank;
            this.dxNotificationLayoutControlGroup.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.dxNotificationLayoutControlGroup.BackgroundImageVisible = true;
            this.dxNotificationLayoutControlGroup.ContentImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            resources.ApplyResources(this.dxNotificationLayoutControlGroup, "dxNotificationLayoutControlGroup");
            this.dxNotificationLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1,
            this.dxNotificationButton1LayoutControlItem,
            this.dxNotificationHyperlinkLayoutControlItem});
            this.dxNotificationLayoutControlGroup.Location = new System.Drawing.Point(0, 0);
            this.dxNotificationLayoutControlGroup.Name = "dxNotificationLayoutControlGroup";
            this.dxNotificationLayoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
            this.dxNotificationLayoutControlGroup.Size = new System.Drawing.Size(676, 55);
            this.dxNotificationLayoutControlGroup.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.dxNotificationLabelControl;
            resources.ApplyResources(this.layoutControlItem1, "layoutControlItem1");
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(558, 24);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextToControlDistance = 0;
            this.layoutControlItem1.TextVisible = false;
            // 
            // dxNotificationButton1LayoutControlItem
            // 
            this.dxNotificationButton1LayoutControlItem.Control = this.dxNotificationButton1;
            this.dxNotificationButton1LayoutControlItem.ControlAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            resources.ApplyResources(this.dxNotificationButton1LayoutControlItem, "dxNotificationButton1LayoutControlItem");
            this.dxNotificationButton1LayoutControlItem.Location = new System.Drawing.Point(558, 0);
            this.dxNotificationButton1LayoutControlItem.Name = "dxNotificationButton1LayoutControlItem";
            this.dxNotificationButton1LayoutControlItem.Size = new System.Drawing.Size(104, 41);
            this.dxNotificationButton1LayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxNotificationButton1LayoutControlItem.TextToControlDistance = 0;
            this.dxNotificationButton1LayoutControlItem.TextVisible = false;
            // 
            // dxNotificationHyperlinkLayoutControlItem
            // 
            this.dxNotificationHyperlinkLayoutControlItem.Control = this.dxNotificationHyperlinkControl;
            resources.ApplyResources(this.dxNotificationHyperlinkLayoutControlItem, "dxNotificationHyperlinkLayoutControlItem");
            this.dxNotificationHyperlinkLayoutControlItem.Location = new System.Drawing.Point(0, 24);
            this.dxNotificationHyperlinkLayoutControlItem.Name = "dxNotificationHyperlinkLayoutControlItem";
            this.dxNotificationHyperlinkLayoutControlItem.Size = new System.Drawing.Size(558, 17);
            this.dxNotificationHyperlinkLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxNotificationHyperlinkLayoutControlItem.TextToControlDistance = 0;
            this.dxNotificationHyperlinkLayoutControlItem.TextVisible = false;
            // 
            // layoutControl2
            // 
            this.layoutControl2.AllowCustomization = false;
            resources.ApplyResources(this.layoutControl2, "layoutControl2");
            this.layoutControl2.Controls.Add(this.startOverButton);
            this.layoutControl2.Controls.Add(this.openButton);
            this.layoutControl2.Controls.Add(this.resumeButton);
            this.layoutControl2.Controls.Add(this.pauseButton);
            this.layoutControl2.Controls.Add(this.installButton);
            this.layoutControl2.Controls.Add(this.selectedItemStatusLabel);
            this.layoutControl2.Name = "layoutControl2";
            this.layoutControl2.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(961, 252, 545, 600);
            this.layoutControl2.Root = this.layoutControlGroup2;
            // 
            // startOverButton
            // 
            resources.ApplyResources(this.startOverButton, "startOverButton");
            this.startOverButton.Name = "startOverButton";
            this.startOverButton.StyleController = this.layoutControl2;
            this.startOverButton.Click += new System.EventHandler(this.startOverButton_Click);
            // 
            // openButton
            // 
            resources.ApplyResources(this.openButton, "openButton");
            this.openButton.Name = "openButton";
            this.openButton.StyleController = this.layoutControl2;
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // resumeButton
            // 
            resources.ApplyResources(this.resumeButton, "resumeButton");
            this.resumeButton.Name = "resumeButton";
            this.resumeButton.StyleController = this.layoutControl2;
            this.resumeButton.Click += new System.EventHandler(this.resumeButton_Click);
            // 
            // pauseButton
            // 
            resources.ApplyResources(this.pauseButton, "pauseButton");
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.StyleController = this.layoutControl2;
            this.pauseButton.Click += new System.EventHandler(this.pauseButton_Click);
            // 
            // installButton
            // 
            resources.ApplyResources(this.installButton, "installButton");
            this.installButton.Name = "installButton";
            this.installButton.StyleController = this.layoutControl2;
            this.installButton.Click += new System.EventHandler(this.installButton_Click);
            // 
            // selectedItemStatusLabel
            // 
            this.selectedItemStatusLabel.AllowHtmlString = true;
            this.selectedItemStatusLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.selectedItemStatusLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            resources.ApplyResources(this.selectedItemStatusLabel, "selectedItemStatusLabel");
            this.selectedItemStatusLabel.Name = "selectedItemStatusLabel";
            this.selectedItemStatusLabel.StyleController = this.layoutControl2;
            // 
            // layoutControlGroup2
            // 
            this.layoutControlGroup2.ContentImage = global::TELRAVIK.UpdateService.UpdateView.Properties.Resources.ni_logo;
            this.layoutControlGroup2.ContentImageAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            resources.ApplyResources(this.layoutControlGroup2, "layoutControlGroup2");
            this.layoutControlGroup2.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Horizontal;
            this.layoutControlGroup2.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup2.GroupBordersVisible = false;
            this.layoutControlGroup2.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.dxCancelButtonLayoutControlItem,
            this.dxOpenDirectoryLayoutControlItem,
            this.dxResumeButtonLayoutControlItem,
            this.dxPauseButtonLayoutControlItem,
            this.dxInstallButtonLayoutControlItem,
            this.dxStatusLabelLayoutControlItem,
            this.emptySpaceItem1,
            this.emptySpaceItem3,
            this.emptySpaceItem4});
            this.layoutControlGroup2.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup2.Name = "layoutControlGroup2";
            this.layoutControlGroup2.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 10, 0, 0);
            this.layoutControlGroup2.Size = new System.Drawing.Size(684, 50);
            this.layoutControlGroup2.TextVisible = false;
            // 
            // dxCancelButtonLayoutControlItem
            // 
            this.dxCancelButtonLayoutControlItem.Control = this.startOverButton;
            resources.ApplyResources(this.dxCancelButtonLayoutControlItem, "dxCancelButtonLayoutControlItem");
            this.dxCancelButtonLayoutControlItem.Location = new System.Drawing.Point(584, 11);
            this.dxCancelButtonLayoutControlItem.Name = "dxCancelButtonLayoutControlItem";
            this.dxCancelButtonLayoutControlItem.Size = new System.Drawing.Size(85, 29);
            this.dxCancelButtonLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxCancelButtonLayoutControlItem.TextToControlDistance = 0;
            this.dxCancelButtonLayoutControlItem.TextVisible = false;
            this.dxCancelButtonLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // dxOpenDirectoryLayoutControlItem
            // 
            this.dxOpenDirectoryLayoutControlItem.Control = this.openButton;
            resources.ApplyResources(this.dxOpenDirectoryLayoutControlItem, "dxOpenDirectoryLayoutControlItem");
            this.dxOpenDirectoryLayoutControlItem.Location = new System.Drawing.Point(465, 11);
            this.dxOpenDirectoryLayoutControlItem.Name = "dxOpenDirectoryLayoutControlItem";
            this.dxOpenDirectoryLayoutControlItem.Size = new System.Drawing.Size(119, 29);
            this.dxOpenDirectoryLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxOpenDirectoryLayoutControlItem.TextToControlDistance = 0;
            this.dxOpenDirectoryLayoutControlItem.TextVisible = false;
            this.dxOpenDirectoryLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // dxResumeButtonLayoutControlItem
            // 
            this.dxResumeButtonLayoutControlItem.Control = this.resumeButton;
            resources.ApplyResources(this.dxResumeButtonLayoutControlItem, "dxResumeButtonLayoutControlItem");
            this.dxResumeButtonLayoutControlItem.Location = new System.Drawing.Point(386, 11);
            this.dxResumeButtonLayoutControlItem.Name = "dxResumeButtonLayoutControlItem";
            this.dxResumeButtonLayoutControlItem.Size = new System.Drawing.Size(79, 29);
            this.dxResumeButtonLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxResumeButtonLayoutControlItem.TextToControlDistance = 0;
            this.dxResumeButtonLayoutControlItem.TextVisible = false;
            this.dxResumeButtonLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // dxPauseButtonLayoutControlItem
            // 
            this.dxPauseButtonLayoutControlItem.Control = this.pauseButton;
            resources.ApplyResources(this.dxPauseButtonLayoutControlItem, "dxPauseButtonLayoutControlItem");
            this.dxPauseButtonLayoutControlItem.Location = new System.Drawing.Point(307, 11);
            this.dxPauseButtonLayoutControlItem.Name = "dxPauseButtonLayoutControlItem";
            this.dxPauseButtonLayoutControlItem.Size = new System.Drawing.Size(79, 29);
            this.dxPauseButtonLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxPauseButtonLayoutControlItem.TextToControlDistance = 0;
            this.dxPauseButtonLayoutControlItem.TextVisible = false;
            this.dxPauseButtonLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // dxInstallButtonLayoutControlItem
            // 
            this.dxInstallButtonLayoutControlItem.Control = this.installButton;
            resources.ApplyResources(this.dxInstallButtonLayoutControlItem, "dxInstallButtonLayoutControlItem");
            this.dxInstallButtonLayoutControlItem.Location = new System.Drawing.Point(228, 11);
            this.dxInstallButtonLayoutControlItem.Name = "dxInstallButtonLayoutControlItem";
            this.dxInstallButtonLayoutControlItem.Size = new System.Drawing.Size(79, 29);
            this.dxInstallButtonLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxInstallButtonLayoutControlItem.TextToControlDistance = 0;
            this.dxInstallButtonLayoutControlItem.TextVisible = false;
            this.dxInstallButtonLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // dxStatusLabelLayoutControlItem
            // 
            this.dxStatusLabelLayoutControlItem.Control = this.selectedItemStatusLabel;
            this.dxStatusLabelLayoutControlItem.ControlAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            resources.ApplyResources(this.dxStatusLabelLayoutControlItem, "dxStatusLabelLayoutControlItem");
            this.dxStatusLabelLayoutControlItem.Location = new System.Drawing.Point(154, 0);
            this.dxStatusLabelLayoutControlItem.MaxSize = new System.Drawing.Size(0, 50);
            this.dxStatusLabelLayoutControlItem.MinSize = new System.Drawing.Size(14, 8);
            this.dxStatusLabelLayoutControlItem.Name = "dxStatusLabelLayoutControlItem";
            this.dxStatusLabelLayoutControlItem.Size = new System.Drawing.Size(74, 50);
            this.dxStatusLabelLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.dxStatusLabelLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.dxStatusLabelLayoutControlItem.TextToControlDistance = 0;
            this.dxStatusLabelLayoutControlItem.TextVisible = false;
            this.dxStatusLabelLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 0);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(154, 50);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem3, "emptySpaceItem3");
            this.emptySpaceItem3.Location = new System.Drawing.Point(228, 0);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.emptySpaceItem3.Size = new System.Drawing.Size(441, 11);
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem4, "emptySpaceItem4");
            this.emptySpaceItem4.Location = new System.Drawing.Point(228, 40);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.emptySpaceItem4.Size = new System.Drawing.Size(441, 10);
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // barManager1
            // 
            this.barManager1.AllowCustomization = false;
            this.barManager1.AllowMoveBarOnToolbar = false;
            this.barManager1.AllowQuickCustomization = false;
            this.barManager1.AllowShowToolbarsPopup = false;
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar2});
            this.barManager1.Controller = this.barAndDockingController1;
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.fileBarSubItem,
            this.editBarSubItem,
            this.helpBarSubItem,
            this.helpContentsBarButtonItem,
            this.privacyPolicyBarButtonItem,
            this.aboutBarButtonItem,
            this.driversAndUpdatesBarButtonItem,
            this.exportListBarButtonItem,
            this.selectAllCriticalBarButtonItem,
            this.selectNoneBarButtonItem,
            this.showHiddenUpdatesBarCheckItem,
            this.checkForUpdatesBarButtonItem,
            this.preferencesBarButtonItem,
            this.exitBarButtonItem});
            this.barManager1.MainMenu = this.bar2;
            this.barManager1.MaxItemId = 15;
            this.barManager1.ShowFullMenus = true;
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.fileBarSubItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.editBarSubItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.helpBarSubItem)});
            this.bar2.OptionsBar.DrawDragBorder = false;
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            resources.ApplyResources(this.bar2, "bar2");
            // 
            // fileBarSubItem
            // 
            resources.ApplyResources(this.fileBarSubItem, "fileBarSubItem");
            this.fileBarSubItem.Id = 0;
            this.fileBarSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.checkForUpdatesBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.preferencesBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.exitBarButtonItem, true)});
            this.fileBarSubItem.Name = "fileBarSubItem";
            // 
            // checkForUpdatesBarButtonItem
            // 
            resources.ApplyResources(this.checkForUpdatesBarButtonItem, "checkForUpdatesBarButtonItem");
            this.checkForUpdatesBarButtonItem.Id = 12;
            this.checkForUpdatesBarButtonItem.Name = "checkForUpdatesBarButtonItem";
            this.checkForUpdatesBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.checkForUpdatesBarButtonItem_ItemClick);
            // 
            // preferencesBarButtonItem
            // 
            resources.ApplyResources(this.preferencesBarButtonItem, "preferencesBarButtonItem");
            this.preferencesBarButtonItem.Id = 13;
            this.preferencesBarButtonItem.Name = "preferencesBarButtonItem";
            this.preferencesBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.preferencesBarButtonItem_ItemClick);
            // 
            // exitBarButtonItem
            // 
            resources.ApplyResources(this.exitBarButtonItem, "exitBarButtonItem");
            this.exitBarButtonItem.Id = 14;
            this.exitBarButtonItem.Name = "exitBarButtonItem";
            this.exitBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exitBarButtonItem_ItemClick);
            // 
            // editBarSubItem
            // 
            resources.ApplyResources(this.editBarSubItem, "editBarSubItem");
            this.editBarSubItem.Id = 1;
            this.editBarSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.exportListBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.selectAllCriticalBarButtonItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.selectNoneBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showHiddenUpdatesBarCheckItem)});
            this.editBarSubItem.Name = "editBarSubItem";
            // 
            // exportListBarButtonItem
            // 
            resources.ApplyResources(this.exportListBarButtonItem, "exportListBarButtonItem");
            this.exportListBarButtonItem.Id = 7;
            this.exportListBarButtonItem.Name = "exportListBarButtonItem";
            this.exportListBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exportListBarButtonItem_ItemClick);
            // 
            // selectAllCriticalBarButtonItem
            // 
            resources.ApplyResources(this.selectAllCriticalBarButtonItem, "selectAllCriticalBarButtonItem");
            this.selectAllCriticalBarButtonItem.Id = 8;
            this.selectAllCriticalBarButtonItem.Name = "selectAllCriticalBarButtonItem";
            this.selectAllCriticalBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.selectAllCriticalBarButtonItem_ItemClick);
            // 
            // selectNoneBarButtonItem
            // 
            resources.ApplyResources(this.selectNoneBarButtonItem, "selectNoneBarButtonItem");
            this.selectNoneBarButtonItem.Id = 9;
            this.selectNoneBarButtonItem.Name = "selectNoneBarButtonItem";
            this.selectNoneBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.selectNoneBarButtonItem_ItemClick);
            // 
            // showHiddenUpdatesBarCheckItem
            // 
            resources.ApplyResources(this.showHiddenUpdatesBarCheckItem, "showHiddenUpdatesBarCheckItem");
            this.showHiddenUpdatesBarCheckItem.Id = 11;
            this.showHiddenUpdatesBarCheckItem.Name = "showHiddenUpdatesBarCheckItem";
            this.showHiddenUpdatesBarCheckItem.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.showHiddenUpdatesBarCheckItem_CheckedChanged);
            // 
            // helpBarSubItem
            // 
            resources.ApplyResources(this.helpBarSubItem, "helpBarSubItem");
            this.helpBarSubItem.Id = 2;
            this.helpBarSubItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.helpContentsBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.privacyPolicyBarButtonItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.aboutBarButtonItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.driversAndUpdatesBarButtonItem)});
            this.helpBarSubItem.Name = "helpBarSubItem";
            // 
            // helpContentsBarButtonItem
            // 
            resources.ApplyResources(this.helpContentsBarButtonItem, "helpContentsBarButtonItem");
            this.helpContentsBarButtonItem.Id = 3;
            this.helpContentsBarButtonItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F1);
            this.helpContentsBarButtonItem.Name = "helpContentsBarButtonItem";
            this.helpContentsBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.helpContentsBarButtonItem_ItemClick);
            // 
            // privacyPolicyBarButtonItem
            // 
            resources.ApplyResources(this.privacyPolicyBarButtonItem, "privacyPolicyBarButtonItem");
            this.privacyPolicyBarButtonItem.Id = 4;
            this.privacyPolicyBarButtonItem.Name = "privacyPolicyBarButtonItem";
            this.privacyPolicyBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.privacyPolicyBarButtonItem_ItemClick);
            // 
            // aboutBarButtonItem
            // 
            resources.ApplyResources(this.aboutBarButtonItem, "aboutBarButtonItem");
            this.aboutBarButtonItem.Id = 5;
            this.aboutBarButtonItem.Name = "aboutBarButtonItem";
            this.aboutBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.aboutBarButtonItem_ItemClick);
            // 
            // driversAndUpdatesBarButtonItem
            // 
            resources.ApplyResources(this.driversAndUpdatesBarButtonItem, "driversAndUpdatesBarButtonItem");
            this.driversAndUpdatesBarButtonItem.Id = 6;
            this.driversAndUpdatesBarButtonItem.Name = "driversAndUpdatesBarButtonItem";
            this.driversAndUpdatesBarButtonItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.driversAndUpdatesBarButtonItem_ItemClick);
            // 
            // barAndDockingController1
            // 
            this.barAndDockingController1.PropertiesBar.AllowLinkLighting = false;
            this.barAndDockingController1.PropertiesBar.DefaultGlyphSize = new System.Drawing.Size(16, 16);
            this.barAndDockingController1.PropertiesBar.DefaultLargeGlyphSize = new System.Drawing.Size(32, 32);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            resources.ApplyResources(this.barDockControlTop, "barDockControlTop");
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            resources.ApplyResources(this.barDockControlBottom, "barDockControlBottom");
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            resources.ApplyResources(this.barDockControlLeft, "barDockControlLeft");
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            resources.ApplyResources(this.barDockControlRight, "barDockControlRight");
            // 
            // panelControl3
            // 
            this.panelControl3.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("panelControl3.Appearance.BackColor")));
            this.panelControl3.Appearance.Options.UseBackColor = true;
            this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.layoutControl2);
            resources.ApplyResources(this.panelControl3, "panelControl3");
            this.panelControl3.Name = "panelControl3";
            // 
            // pipelineTimer
            // 
            this.pipelineTimer.Tick += new System.EventHandler(this.pipelineTimer_Tick);
            // 
            // UpdateServiceWindow
            // 
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("UpdateServiceWindow.Appearance.BackColor")));
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.panelControl3);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.DoubleBuffered = true;
            this.Name = "UpdateServiceWindow";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.usXtraGridPageLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.usXtraProgressLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationButton1LayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxNotificationHyperlinkLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl2)).EndInit();
            this.layoutControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxCancelButtonLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxOpenDirectoryLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxResumeButtonLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxPauseButtonLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxInstallButtonLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dxStatusLabelLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SaveFileDialog savePDFDialog;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.BarSubItem fileBarSubItem;
        private DevExpress.XtraBars.BarSubItem editBarSubItem;
        private DevExpress.XtraBars.BarSubItem helpBarSubItem;
        private DevExpress.XtraBars.BarButtonItem helpContentsBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem privacyPolicyBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem aboutBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem driversAndUpdatesBarButtonItem;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem checkForUpdatesBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem preferencesBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem exitBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem exportListBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem selectAllCriticalBarButtonItem;
        private DevExpress.XtraBars.BarButtonItem selectNoneBarButtonItem;
        private DevExpress.XtraBars.BarCheckItem showHiddenUpdatesBarCheckItem;
        private TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl.UsXtraGridPage usXtraGridPage;
        private TELRAVIK.UpdateService.UpdateView.Controls.UsXtraProgressControl usXtraProgressControl;
        private DevExpress.XtraBars.BarAndDockingController barAndDockingController1;
        private DevExpress.XtraEditors.SimpleButton startOverButton;
        private DevExpress.XtraEditors.SimpleButton installButton;
        private DevExpress.XtraEditors.SimpleButton resumeButton;
        private DevExpress.XtraEditors.SimpleButton pauseButton;
        private DevExpress.XtraEditors.SimpleButton openButton;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem usXtraGridPageLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem usXtraProgressLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlGroup dxNotificationLayoutControlGroup;
        private DevExpress.XtraEditors.SimpleButton dxNotificationButton1;
        private DevExpress.XtraEditors.LabelControl dxNotificationLabelControl;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem dxNotificationButton1LayoutControlItem;
        private DevExpress.XtraLayout.LayoutControl layoutControl2;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup2;
        private DevExpress.XtraLayout.LayoutControlItem dxCancelButtonLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem dxOpenDirectoryLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem dxResumeButtonLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem dxPauseButtonLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem dxInstallButtonLayoutControlItem;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraEditors.PanelControl panelControl3;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraEditors.HyperlinkLabelControl dxNotificationHyperlinkControl;
        private DevExpress.XtraLayout.LayoutControlItem dxNotificationHyperlinkLayoutControlItem;
        private DevExpress.XtraEditors.LabelControl selectedItemStatusLabel;
        private DevExpress.XtraLayout.LayoutControlItem dxStatusLabelLayoutControlItem;
        private System.Windows.Forms.Timer pipelineTimer;
    }
}
