using System;
using System.Windows.Forms;
using System.ComponentModel;

using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  partial class MainDialog {
    /// <summary>
    /// 必要なデザイナ変数です。
    /// </summary>
    private IContainer components;

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false です。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();

      base.Dispose(disposing);
    }

    #region Windows フォーム デザイナで生成されたコード

    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDialog));

      splitContainerMain = new System.Windows.Forms.SplitContainer();
      tabControlTracks = new System.Windows.Forms.TabControl();
      tabPageEffects = new System.Windows.Forms.TabPage();
      trackListView = new Selraren.Applications.ThbgmExtractor.ExtendedTrackListView();

      contextMenuStripTrackList = new System.Windows.Forms.ContextMenuStrip(components);
      toolStripMenuItemTrackList_ExtractTrack = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemTrackList_AbortExtraction = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
      
      tabPageTags = new System.Windows.Forms.TabPage();

      trackTagListView = new Selraren.Applications.ThbgmExtractor.TrackTagListView();
      productSelector = new Selraren.Windows.Forms.ThbgmPlayer.ProductSelector();
      player = new Selraren.Windows.Forms.ThbgmPlayer.Player();
      toolStripMenuItemEdit_EditEffectsCollective = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemEdit_FadingCurveType = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemEdit_TimesToRepeat = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemEdit_CheckAll = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemEdit_UncheckAll = new System.Windows.Forms.ToolStripMenuItem();
      timerLog = new System.Windows.Forms.Timer(components);
      textBoxLog = new System.Windows.Forms.TextBox();
      menuStrip = new System.Windows.Forms.MenuStrip();
      toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Open = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Open_ExtractionConfig = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Open_BmgSource = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_SaveExtractionConfigAs = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_SaveExtractionConfig = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_RecentFiles = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_RecentFiles_Separator = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_RecentFiles_Clear = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_Import = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Import_ThplayApplicationConfig = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Import_THxxBGMFadeoutSettings = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Import_THxxBGMSettings = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Export = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_Export_THxxBGMFadeoutSettings = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_Export_TitleFiles = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_ReloadTitleFiles = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemFile_ReloadEncoderConfigFile = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemFile_Quit = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemEdit_EditTagsCollective = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemExtract = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemExtract_Extract = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemExtract_Abort = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
      toolStripMenuItemExtract_ExtractTrack = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
      toolStripMenuItemHelp_About = new System.Windows.Forms.ToolStripMenuItem();
      backgroundWorkerExtraction = new Selraren.Applications.ThbgmExtractor.ExtractBackgroundWorker();
      ((System.ComponentModel.ISupportInitialize)(splitContainerMain)).BeginInit();
      splitContainerMain.Panel1.SuspendLayout();
      splitContainerMain.Panel2.SuspendLayout();
      splitContainerMain.SuspendLayout();
      tabControlTracks.SuspendLayout();
      tabPageEffects.SuspendLayout();
      contextMenuStripTrackList.SuspendLayout();
      tabPageTags.SuspendLayout();
      menuStrip.SuspendLayout();
      SuspendLayout();
      //
      // splitContainerMain
      //
      resources.ApplyResources(splitContainerMain, "splitContainerMain");
      splitContainerMain.Name = "splitContainerMain";
      //
      // splitContainerMain.Panel1
      //
      splitContainerMain.Panel1.Controls.Add(this.tabControlTracks);
      splitContainerMain.Panel1.Controls.Add(this.productSelector);
      //
      // splitContainerMain.Panel2
      //
      splitContainerMain.Panel2.Controls.Add(this.player);
      //
      // tabControlTracks
      //
      resources.ApplyResources(tabControlTracks, "tabControlTracks");
      tabControlTracks.Controls.Add(this.tabPageEffects);
      tabControlTracks.Controls.Add(this.tabPageTags);
      tabControlTracks.Multiline = true;
      tabControlTracks.Name = "tabControlTracks";
      tabControlTracks.SelectedIndex = 0;
      //
      // tabPageEffects
      //
      tabPageEffects.Controls.Add(this.trackListView);
      resources.ApplyResources(tabPageEffects, "tabPageEffects");
      tabPageEffects.Name = "tabPageEffects";
      tabPageEffects.UseVisualStyleBackColor = true;
      //
      // trackListView
      //
      trackListView.CheckBoxes = true;
      trackListView.ContextMenuStrip = contextMenuStripTrackList;
      resources.ApplyResources(trackListView, "trackListView");
      trackListView.FullRowSelect = true;
      trackListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      trackListView.HideSelection = false;
      trackListView.MultiSelect = false;
      trackListView.Name = "trackListView";
      trackListView.Product = null;
      trackListView.UseCompatibleStateImageBehavior = false;
      trackListView.View = System.Windows.Forms.View.Details;
      //
      // contextMenuStripTrackList
      //
      contextMenuStripTrackList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemTrackList_ExtractTrack,
            toolStripMenuItemTrackList_AbortExtraction,
            toolStripMenuItem9});
      contextMenuStripTrackList.Name = "contextMenuStripTrackList";
      resources.ApplyResources(contextMenuStripTrackList, "contextMenuStripTrackList");
      //
      // toolStripMenuItemTrackList_ExtractTrack
      //
      toolStripMenuItemTrackList_ExtractTrack.Name = "toolStripMenuItemTrackList_ExtractTrack";
      resources.ApplyResources(toolStripMenuItemTrackList_ExtractTrack, "toolStripMenuItemTrackList_ExtractTrack");
      toolStripMenuItemTrackList_ExtractTrack.Click += new System.EventHandler(toolStripMenuItemTrackList_ExtractTrack_Click);
      //
      // toolStripMenuItemTrackList_AbortExtraction
      //

      toolStripMenuItemTrackList_AbortExtraction.Name = "toolStripMenuItemTrackList_AbortExtraction";
      resources.ApplyResources(toolStripMenuItemTrackList_AbortExtraction, "toolStripMenuItemTrackList_AbortExtraction");
      toolStripMenuItemTrackList_AbortExtraction.Click += new System.EventHandler(toolStripMenuItemTrackList_AbortExtraction_Click);
      //
      // toolStripMenuItem9
      //
      toolStripMenuItem9.Name = "toolStripMenuItem9";
      resources.ApplyResources(toolStripMenuItem9, "toolStripMenuItem9");
      //
      // tabPageTags
      //
      tabPageTags.Controls.Add(this.trackTagListView);
      resources.ApplyResources(tabPageTags, "tabPageTags");
      tabPageTags.Name = "tabPageTags";
      tabPageTags.UseVisualStyleBackColor = true;
      //
      // trackTagListView
      //
      resources.ApplyResources(trackTagListView, "trackTagListView");
      trackTagListView.FullRowSelect = true;
      trackTagListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      trackTagListView.HideSelection = false;
      trackTagListView.MultiSelect = false;
      trackTagListView.Name = "trackTagListView";
      trackTagListView.UseCompatibleStateImageBehavior = false;
      trackTagListView.View = System.Windows.Forms.View.Details;
      //
      // productSelector
      //
      productSelector.AllowDrop = true;
      resources.ApplyResources(productSelector, "productSelector");
      productSelector.BgmSourcePath = "";
      productSelector.Name = "productSelector";
      //
      // player
      //
      player.BgmSourcePath = null;
      resources.ApplyResources(player, "player");
      player.Name = "player";
      player.Position = System.TimeSpan.Parse("00:00:00");
      player.Repeat = false;
      player.Track = null;
      player.Volume = 75;
      //
      // toolStripMenuItemEdit_EditEffectsCollective
      //
      toolStripMenuItemEdit_EditEffectsCollective.Name = "toolStripMenuItemEdit_EditEffectsCollective";
      resources.ApplyResources(toolStripMenuItemEdit_EditEffectsCollective, "toolStripMenuItemEdit_EditEffectsCollective");
      toolStripMenuItemEdit_EditEffectsCollective.Click += new System.EventHandler(toolStripMenuItemEdit_EditEffectsCollective_Click);
      //
      // toolStripMenuItem3
      //
      toolStripMenuItem3.Name = "toolStripMenuItem3";
      resources.ApplyResources(toolStripMenuItem3, "toolStripMenuItem3");
      //
      // toolStripMenuItemEdit_FadingCurveType
      //
      toolStripMenuItemEdit_FadingCurveType.Name = "toolStripMenuItemEdit_FadingCurveType";
      resources.ApplyResources(toolStripMenuItemEdit_FadingCurveType, "toolStripMenuItemEdit_FadingCurveType");
      //
      // toolStripMenuItemEdit_TimesToRepeat
      //
      toolStripMenuItemEdit_TimesToRepeat.Name = "toolStripMenuItemEdit_TimesToRepeat";
      resources.ApplyResources(toolStripMenuItemEdit_TimesToRepeat, "toolStripMenuItemEdit_TimesToRepeat");
      //
      // toolStripMenuItem4
      //
      toolStripMenuItem4.Name = "toolStripMenuItem4";
      resources.ApplyResources(toolStripMenuItem4, "toolStripMenuItem4");
      //
      // toolStripMenuItemEdit_CheckAll
      //
      toolStripMenuItemEdit_CheckAll.Name = "toolStripMenuItemEdit_CheckAll";
      resources.ApplyResources(toolStripMenuItemEdit_CheckAll, "toolStripMenuItemEdit_CheckAll");
      //
      // toolStripMenuItemEdit_UncheckAll
      //
      toolStripMenuItemEdit_UncheckAll.Name = "toolStripMenuItemEdit_UncheckAll";
      resources.ApplyResources(toolStripMenuItemEdit_UncheckAll, "toolStripMenuItemEdit_UncheckAll");
      //
      // timerLog
      //
      timerLog.Interval = 250;
      timerLog.Tick += timerLog_Tick;
      //
      // textBoxLog
      //
      resources.ApplyResources(textBoxLog, "textBoxLog");
      textBoxLog.Name = "textBoxLog";
      textBoxLog.ReadOnly = true;
      //
      // menuStrip
      //
      resources.ApplyResources(menuStrip, "menuStrip");
      menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile,
            toolStripMenuItemEdit,
            toolStripMenuItemExtract,
            toolStripMenuItemHelp});
      menuStrip.Name = "menuStrip";
      //
      // toolStripMenuItemFile
      //
      toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile_Open,
            toolStripMenuItemFile_SaveExtractionConfigAs,
            toolStripMenuItemFile_SaveExtractionConfig,
            toolStripMenuItem1,
            toolStripMenuItemFile_RecentFiles,
            toolStripMenuItem6,
            toolStripMenuItemFile_Import,
            toolStripMenuItemFile_Export,
            toolStripMenuItem5,
            toolStripMenuItemFile_ReloadTitleFiles,
            toolStripMenuItemFile_ReloadEncoderConfigFile,
            toolStripMenuItem10,
            toolStripMenuItemFile_Quit});
      toolStripMenuItemFile.Name = "toolStripMenuItemFile";
      resources.ApplyResources(toolStripMenuItemFile, "toolStripMenuItemFile");
      //
      // toolStripMenuItemFile_Open
      //
      toolStripMenuItemFile_Open.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile_Open_ExtractionConfig,
            toolStripMenuItemFile_Open_BmgSource});
      toolStripMenuItemFile_Open.Name = "toolStripMenuItemFile_Open";
      resources.ApplyResources(toolStripMenuItemFile_Open, "toolStripMenuItemFile_Open");
      //
      // toolStripMenuItemFile_Open_ExtractionConfig
      //
      toolStripMenuItemFile_Open_ExtractionConfig.Name = "toolStripMenuItemFile_Open_ExtractionConfig";
      resources.ApplyResources(toolStripMenuItemFile_Open_ExtractionConfig, "toolStripMenuItemFile_Open_ExtractionConfig");
      toolStripMenuItemFile_Open_ExtractionConfig.Click += new System.EventHandler(toolStripMenuItemFile_Open_ExtractionConfig_Click);
      //
      // toolStripMenuItemFile_Open_BmgSource
      //
      toolStripMenuItemFile_Open_BmgSource.Name = "toolStripMenuItemFile_Open_BmgSource";
      resources.ApplyResources(toolStripMenuItemFile_Open_BmgSource, "toolStripMenuItemFile_Open_BmgSource");
      toolStripMenuItemFile_Open_BmgSource.Click += new System.EventHandler(toolStripMenuItemFile_Open_BmgSource_Click);
      //
      // toolStripMenuItemFile_SaveExtractionConfigAs
      //
      toolStripMenuItemFile_SaveExtractionConfigAs.Name = "toolStripMenuItemFile_SaveExtractionConfigAs";
      resources.ApplyResources(toolStripMenuItemFile_SaveExtractionConfigAs, "toolStripMenuItemFile_SaveExtractionConfigAs");
      toolStripMenuItemFile_SaveExtractionConfigAs.Click += new System.EventHandler(toolStripMenuItemFile_SaveExtractionConfigAs_Click);
      //
      // toolStripMenuItemFile_SaveExtractionConfig
      //
      toolStripMenuItemFile_SaveExtractionConfig.Name = "toolStripMenuItemFile_SaveExtractionConfig";
      resources.ApplyResources(toolStripMenuItemFile_SaveExtractionConfig, "toolStripMenuItemFile_SaveExtractionConfig");
      toolStripMenuItemFile_SaveExtractionConfig.Click += new System.EventHandler(toolStripMenuItemFile_SaveExtractionConfig_Click);
      //
      // toolStripMenuItem1
      //
      toolStripMenuItem1.Name = "toolStripMenuItem1";
      resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");
      //
      // toolStripMenuItemFile_RecentFiles
      //
      toolStripMenuItemFile_RecentFiles.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile_RecentFiles_Separator,
            toolStripMenuItemFile_RecentFiles_Clear});
      toolStripMenuItemFile_RecentFiles.Name = "toolStripMenuItemFile_RecentFiles";
      resources.ApplyResources(toolStripMenuItemFile_RecentFiles, "toolStripMenuItemFile_RecentFiles");
      toolStripMenuItemFile_RecentFiles.DropDownOpening += toolStripMenuItemFile_RecentFiles_DropDownOpening;
      //
      // toolStripMenuItemFile_RecentFiles_Separator
      //
      toolStripMenuItemFile_RecentFiles_Separator.Name = "toolStripMenuItemFile_RecentFiles_Separator";
      resources.ApplyResources(toolStripMenuItemFile_RecentFiles_Separator, "toolStripMenuItemFile_RecentFiles_Separator");
      //
      // toolStripMenuItemFile_RecentFiles_Clear
      //
      toolStripMenuItemFile_RecentFiles_Clear.Name = "toolStripMenuItemFile_RecentFiles_Clear";
      resources.ApplyResources(toolStripMenuItemFile_RecentFiles_Clear, "toolStripMenuItemFile_RecentFiles_Clear");
      toolStripMenuItemFile_RecentFiles_Clear.Click += new System.EventHandler(toolStripMenuItemFile_RecentFiles_Clear_Click);
      //
      // toolStripMenuItem6
      //
      toolStripMenuItem6.Name = "toolStripMenuItem6";
      resources.ApplyResources(toolStripMenuItem6, "toolStripMenuItem6");
      //
      // toolStripMenuItemFile_Import
      //
      toolStripMenuItemFile_Import.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile_Import_ThplayApplicationConfig,
            toolStripMenuItemFile_Import_THxxBGMFadeoutSettings,
            toolStripMenuItemFile_Import_THxxBGMSettings});
      toolStripMenuItemFile_Import.Name = "toolStripMenuItemFile_Import";
      resources.ApplyResources(toolStripMenuItemFile_Import, "toolStripMenuItemFile_Import");
      //
      // toolStripMenuItemFile_Import_ThplayApplicationConfig
      //
      toolStripMenuItemFile_Import_ThplayApplicationConfig.Name = "toolStripMenuItemFile_Import_ThplayApplicationConfig";
      resources.ApplyResources(toolStripMenuItemFile_Import_ThplayApplicationConfig, "toolStripMenuItemFile_Import_ThplayApplicationConfig");
      toolStripMenuItemFile_Import_ThplayApplicationConfig.Click += new System.EventHandler(toolStripMenuItemFile_Import_ThplayApplicationConfig_Click);
      //
      // toolStripMenuItemFile_Import_THxxBGMFadeoutSettings
      //
      toolStripMenuItemFile_Import_THxxBGMFadeoutSettings.Name = "toolStripMenuItemFile_Import_THxxBGMFadeoutSettings";
      resources.ApplyResources(toolStripMenuItemFile_Import_THxxBGMFadeoutSettings, "toolStripMenuItemFile_Import_THxxBGMFadeoutSettings");
      toolStripMenuItemFile_Import_THxxBGMFadeoutSettings.Click += new System.EventHandler(toolStripMenuItemFile_Import_THxxBGMFadeoutSettings_Click);
      //
      // toolStripMenuItemFile_Import_THxxBGMSettings
      //
      toolStripMenuItemFile_Import_THxxBGMSettings.Name = "toolStripMenuItemFile_Import_THxxBGMSettings";
      resources.ApplyResources(toolStripMenuItemFile_Import_THxxBGMSettings, "toolStripMenuItemFile_Import_THxxBGMSettings");
      toolStripMenuItemFile_Import_THxxBGMSettings.Click += new System.EventHandler(toolStripMenuItemFile_Import_THxxBGMSettings_Click);
      //
      // toolStripMenuItemFile_Export
      //
      toolStripMenuItemFile_Export.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemFile_Export_THxxBGMFadeoutSettings,
            toolStripMenuItem7,
            toolStripMenuItemFile_Export_TitleFiles});
      toolStripMenuItemFile_Export.Name = "toolStripMenuItemFile_Export";
      resources.ApplyResources(toolStripMenuItemFile_Export, "toolStripMenuItemFile_Export");
      toolStripMenuItemFile_Export.DropDownOpening += toolStripMenuItemFile_ExportTitleFile_DropDownOpening;
      //
      // toolStripMenuItemFile_Export_THxxBGMFadeoutSettings
      //
      toolStripMenuItemFile_Export_THxxBGMFadeoutSettings.Name = "toolStripMenuItemFile_Export_THxxBGMFadeoutSettings";
      resources.ApplyResources(toolStripMenuItemFile_Export_THxxBGMFadeoutSettings, "toolStripMenuItemFile_Export_THxxBGMFadeoutSettings");
      toolStripMenuItemFile_Export_THxxBGMFadeoutSettings.Click += new System.EventHandler(toolStripMenuItemFile_Export_THxxBGMFadeoutSettings_Click);
      //
      // toolStripMenuItem7
      //
      toolStripMenuItem7.Name = "toolStripMenuItem7";
      resources.ApplyResources(toolStripMenuItem7, "toolStripMenuItem7");
      //
      // toolStripMenuItemFile_Export_TitleFiles
      //
      toolStripMenuItemFile_Export_TitleFiles.Name = "toolStripMenuItemFile_Export_TitleFiles";
      resources.ApplyResources(toolStripMenuItemFile_Export_TitleFiles, "toolStripMenuItemFile_Export_TitleFiles");
      //
      // toolStripMenuItem5
      //
      toolStripMenuItem5.Name = "toolStripMenuItem5";
      resources.ApplyResources(toolStripMenuItem5, "toolStripMenuItem5");
      //
      // toolStripMenuItemFile_ReloadTitleFiles
      //
      toolStripMenuItemFile_ReloadTitleFiles.Name = "toolStripMenuItemFile_ReloadTitleFiles";
      resources.ApplyResources(toolStripMenuItemFile_ReloadTitleFiles, "toolStripMenuItemFile_ReloadTitleFiles");
      toolStripMenuItemFile_ReloadTitleFiles.Click += new System.EventHandler(toolStripMenuItemFile_ReloadTitleFiles_Click);
      //
      // toolStripMenuItemFile_ReloadEncoderConfigFile
      //
      toolStripMenuItemFile_ReloadEncoderConfigFile.Name = "toolStripMenuItemFile_ReloadEncoderConfigFile";
      resources.ApplyResources(toolStripMenuItemFile_ReloadEncoderConfigFile, "toolStripMenuItemFile_ReloadEncoderConfigFile");
      toolStripMenuItemFile_ReloadEncoderConfigFile.Click += new System.EventHandler(toolStripMenuItemFile_ReloadEncoderConfigFile_Click);
      //
      // toolStripMenuItem10
      //
      toolStripMenuItem10.Name = "toolStripMenuItem10";
      resources.ApplyResources(toolStripMenuItem10, "toolStripMenuItem10");
      //
      // toolStripMenuItemFile_Quit
      //
      toolStripMenuItemFile_Quit.Name = "toolStripMenuItemFile_Quit";
      resources.ApplyResources(toolStripMenuItemFile_Quit, "toolStripMenuItemFile_Quit");
      toolStripMenuItemFile_Quit.Click += toolStripMenuItemFile_Quit_Click;
      //
      // toolStripMenuItemEdit
      //
      toolStripMenuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemEdit_EditEffectsCollective,
            toolStripMenuItemEdit_EditTagsCollective,
            toolStripMenuItem3,
            toolStripMenuItemEdit_FadingCurveType,
            toolStripMenuItemEdit_TimesToRepeat,
            toolStripMenuItem4,
            toolStripMenuItemEdit_CheckAll,
            toolStripMenuItemEdit_UncheckAll});
      toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
      resources.ApplyResources(toolStripMenuItemEdit, "toolStripMenuItemEdit");
      //
      // toolStripMenuItemEdit_EditTagsCollective
      //
      toolStripMenuItemEdit_EditTagsCollective.Name = "toolStripMenuItemEdit_EditTagsCollective";
      resources.ApplyResources(toolStripMenuItemEdit_EditTagsCollective, "toolStripMenuItemEdit_EditTagsCollective");
      toolStripMenuItemEdit_EditTagsCollective.Click += new System.EventHandler(toolStripMenuItemEdit_EditTagsCollective_Click);
      //
      // toolStripMenuItemExtract
      //
      toolStripMenuItemExtract.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemExtract_Extract,
            toolStripMenuItemExtract_Abort,
            toolStripMenuItem2,
            toolStripMenuItemExtract_ExtractTrack});
      toolStripMenuItemExtract.Name = "toolStripMenuItemExtract";
      resources.ApplyResources(toolStripMenuItemExtract, "toolStripMenuItemExtract");
      //
      // toolStripMenuItemExtract_Extract
      //
      toolStripMenuItemExtract_Extract.Name = "toolStripMenuItemExtract_Extract";
      resources.ApplyResources(toolStripMenuItemExtract_Extract, "toolStripMenuItemExtract_Extract");
      toolStripMenuItemExtract_Extract.Click += new System.EventHandler(toolStripMenuItemExtract_Extract_Click);
      //
      // toolStripMenuItemExtract_Abort
      //
      toolStripMenuItemExtract_Abort.Name = "toolStripMenuItemExtract_Abort";
      resources.ApplyResources(toolStripMenuItemExtract_Abort, "toolStripMenuItemExtract_Abort");
      toolStripMenuItemExtract_Abort.Click += new System.EventHandler(toolStripMenuItemExtract_Abort_Click);
      //
      // toolStripMenuItem2
      //
      toolStripMenuItem2.Name = "toolStripMenuItem2";
      resources.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
      //
      // toolStripMenuItemExtract_ExtractTrack
      //
      toolStripMenuItemExtract_ExtractTrack.Name = "toolStripMenuItemExtract_ExtractTrack";
      resources.ApplyResources(toolStripMenuItemExtract_ExtractTrack, "toolStripMenuItemExtract_ExtractTrack");
      toolStripMenuItemExtract_ExtractTrack.Click += new System.EventHandler(toolStripMenuItemExtract_ExtractTrack_Click);
      //
      // toolStripMenuItemHelp
      //
      toolStripMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItemHelp_About});
      toolStripMenuItemHelp.Name = "toolStripMenuItemHelp";
      resources.ApplyResources(toolStripMenuItemHelp, "toolStripMenuItemHelp");
      //
      // toolStripMenuItemHelp_About
      //
      toolStripMenuItemHelp_About.Name = "toolStripMenuItemHelp_About";
      resources.ApplyResources(toolStripMenuItemHelp_About, "toolStripMenuItemHelp_About");
      toolStripMenuItemHelp_About.Click += new System.EventHandler(toolStripMenuItemHelp_About_Click);
      //
      // backgroundWorkerExtraction
      //
      backgroundWorkerExtraction.WorkerReportsProgress = true;
      backgroundWorkerExtraction.WorkerSupportsCancellation = true;
      backgroundWorkerExtraction.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorkerExtraction_DoWork);
      backgroundWorkerExtraction.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorkerExtraction_ProgressChanged);
      backgroundWorkerExtraction.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorkerExtraction_RunWorkerCompleted);
      //
      // $this
      //
      AllowDrop = true;
      resources.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      Controls.Add(this.textBoxLog);
      Controls.Add(this.splitContainerMain);
      Controls.Add(this.menuStrip);
      MainMenuStrip = this.menuStrip;
      Name = "MainDialog";
      splitContainerMain.Panel1.ResumeLayout(false);
      splitContainerMain.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(splitContainerMain)).EndInit();
      splitContainerMain.ResumeLayout(false);
      tabControlTracks.ResumeLayout(false);
      tabPageEffects.ResumeLayout(false);
      contextMenuStripTrackList.ResumeLayout(false);
      tabPageTags.ResumeLayout(false);
      menuStrip.ResumeLayout(false);
      menuStrip.PerformLayout();
      ResumeLayout(false);
      PerformLayout();

    }

    #endregion

    private SplitContainer splitContainerMain;
    private ProductSelector productSelector;
    private Player player;
    private TextBox textBoxLog;
    private ExtractBackgroundWorker backgroundWorkerExtraction;
    private MenuStrip menuStrip;
    private ToolStripMenuItem toolStripMenuItemFile;
    private ToolStripMenuItem toolStripMenuItemFile_Open;
    private ToolStripMenuItem toolStripMenuItemFile_SaveExtractionConfig;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem toolStripMenuItemFile_RecentFiles;
    private ToolStripSeparator toolStripMenuItem6;
    private ToolStripMenuItem toolStripMenuItemFile_Import;
    private ToolStripMenuItem toolStripMenuItemFile_Import_THxxBGMSettings;
    private ToolStripMenuItem toolStripMenuItemFile_Export;
    private ToolStripSeparator toolStripMenuItem5;
    private ToolStripMenuItem toolStripMenuItemFile_Quit;
    private ToolStripMenuItem toolStripMenuItemFile_Open_ExtractionConfig;
    private ToolStripMenuItem toolStripMenuItemFile_Open_BmgSource;
    private ToolStripMenuItem toolStripMenuItemFile_SaveExtractionConfigAs;
    private ToolStripMenuItem toolStripMenuItemExtract;
    private ToolStripMenuItem toolStripMenuItemExtract_Extract;
    private ToolStripSeparator toolStripMenuItem2;
    private ToolStripMenuItem toolStripMenuItemEdit_EditEffectsCollective;
    private ToolStripSeparator toolStripMenuItem3;
    private ToolStripMenuItem toolStripMenuItemEdit_FadingCurveType;
    private ToolStripMenuItem toolStripMenuItemEdit_TimesToRepeat;
    private ToolStripSeparator toolStripMenuItem4;
    private ToolStripMenuItem toolStripMenuItemEdit_CheckAll;
    private ToolStripMenuItem toolStripMenuItemEdit_UncheckAll;
    private ToolStripMenuItem toolStripMenuItemEdit;
    private ContextMenuStrip contextMenuStripTrackList;
    private ToolStripMenuItem toolStripMenuItemEdit_EditTagsCollective;
    private ToolStripSeparator toolStripMenuItemFile_RecentFiles_Separator;
    private ToolStripMenuItem toolStripMenuItemFile_RecentFiles_Clear;
    private Timer timerLog;
    private ToolStripMenuItem toolStripMenuItemFile_Export_THxxBGMFadeoutSettings;
    private ToolStripSeparator toolStripMenuItem7;
    private ToolStripMenuItem toolStripMenuItemFile_Export_TitleFiles;
    private ToolStripMenuItem toolStripMenuItemFile_Import_THxxBGMFadeoutSettings;
    private ToolStripMenuItem toolStripMenuItemFile_Import_ThplayApplicationConfig;
    private ToolStripMenuItem toolStripMenuItemExtract_ExtractTrack;
    private ToolStripMenuItem toolStripMenuItemTrackList_ExtractTrack;
    private ToolStripSeparator toolStripMenuItem9;
    private ExtendedTrackListView trackListView;
    private TabControl tabControlTracks;
    private TabPage tabPageEffects;
    private TabPage tabPageTags;
    private TrackTagListView trackTagListView;
    private ToolStripMenuItem toolStripMenuItemTrackList_AbortExtraction;
    private ToolStripMenuItem toolStripMenuItemExtract_Abort;
    private ToolStripMenuItem toolStripMenuItemHelp;
    private ToolStripMenuItem toolStripMenuItemHelp_About;
    private ToolStripMenuItem toolStripMenuItemFile_ReloadTitleFiles;
    private ToolStripSeparator toolStripMenuItem10;
    private ToolStripMenuItem toolStripMenuItemFile_ReloadEncoderConfigFile;
  }
}
