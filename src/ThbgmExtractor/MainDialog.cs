/*
 * Hosts the main window: it keeps one ExtractionConfig under edit and keeps it in step with the
 * product selector, the effect track list, the tag list and the player, marking unsaved changes
 * with a trailing "*" in the title. Before any action that would replace the config,
 * CheckAndConfirmSaveExtractionConfig asks whether to save. Extraction runs from
 * ConfigureAndExtract through the options dialog to the background worker, whose progress events
 * update the list and title and whose completion re-enables the menus. The Edit menu items are
 * moved between the menu bar and the track list context menu each time either opens, and a timer
 * copies the shared log into the text box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

using Selraren.Formats.Thbgm;
using Selraren.IO;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  public partial class MainDialog : Form {
    /// <summary>
    /// Set at the end of Initialize; until then CheckAndConfirmSaveExtractionConfig returns true
    /// without prompting, so setup changes never raise save prompts.
    /// </summary>
    bool initialized = false;
    /// <summary>
    /// Position past which the Prev button restarts the current track instead of moving to the
    /// previous one.
    /// </summary>
    static readonly TimeSpan playerCueingThreshold = TimeSpan.FromSeconds(3);

    #region "accessors"
    /// <summary>
    /// Path of the file the config was loaded from or saved to; null means no file yet, which makes
    /// Save fall back to Save As and the title show the product name.
    /// </summary>
    public string CurrentConfigFilePath {
      get {
        return currentConfigFilePath;
      }
      set {
        // Assigning the same path again returns here without refreshing the title.
        if (currentConfigFilePath == value)
          return;

        currentConfigFilePath = value;
        UpdateText();
      }
    }

    /// <summary>
    /// Dirtiness of settings outside the track effects; the title also shows "*" when any track is
    /// dirty, so this flag is only part of the indicator.
    /// </summary>
    public bool IsEditingExtractionConfigDirty {
      get {
        return isEditingExtractionConfigDirty;
      }
      set {
        // Unlike CurrentConfigFilePath there is no equality check, so every assignment refreshes
        // the title.
        isEditingExtractionConfigDirty = value;
        UpdateText();
      }
    }

    internal Player Player {
      get {
        return player;
      }
    }
    #endregion

    #region "fields and readonly props"

    /// <summary>
    /// Config under edit; SetExtractionConfig replaces the instance rather than copying into it, so
    /// code must read this field again rather than keep an old reference.
    /// </summary>
    ExtractionConfig editingExtractionConfig = new ExtractionConfig();

    bool isEditingExtractionConfigDirty = false;

    /// <summary>
    /// Stays null after a product switch is confirmed, so the next Save asks for a file name.
    /// </summary>
    string currentConfigFilePath = null; // null if not constant

    /// <summary>
    /// Filled by the PropertyChanging handler just before BgmSourcePath changes, so the Product
    /// handler can restore the previous path after clearing the selector.
    /// </summary>
    string lastBgmSourcePath = string.Empty;

    #endregion

    #region "main menu items types"
    /// <summary>
    /// Holds its curve type so one shared click handler can read the chosen value from the sender.
    /// </summary>
    class FadingCurveTypeStripMenuItem : ToolStripMenuItem {
      public FadingCurveType FadingCurveType {
        get;
        private set;
      }

      public FadingCurveTypeStripMenuItem(FadingCurveType fadingCurveType, EventHandler onClick)
        :base (Texts.GetText(fadingCurveType), null, onClick)
      {
        FadingCurveType = fadingCurveType;
      }
    }

    /// <summary>
    /// Holds a repeat count for the shared click handler; the label comes from a format resource
    /// that takes the count.
    /// </summary>
    class TimesToRepeatStripMenuItem : ToolStripMenuItem {
      public int TimesToRepeat {
        get;
        private set;
      }

      public TimesToRepeatStripMenuItem(int timesToRepeat, EventHandler onClick)
        :base (ThbgmExtractor.GetText("TimesToRepeatStripMenuItem_FormatString", timesToRepeat), null, onClick)
      {
        TimesToRepeat = timesToRepeat;
      }
    }

    /// <summary>
    /// Shows only the file name but keeps the full path for loading when clicked.
    /// </summary>
    class ExtractionConfigFileStripMenuItem : ToolStripMenuItem {
      public string File {
        get;
        private set;
      }

      public ExtractionConfigFileStripMenuItem(string file, EventHandler onClick)
        :base(Path.GetFileName(file), null, onClick)
      {
        File = file;
      }
    }

    /// <summary>
    /// Used in Export &gt; Title files; the menu text is the product title and the item keeps the
    /// ProductInfo for ExportTitleFile.
    /// </summary>
    class EmbeddedProductInfoToolStripMenuItem : ToolStripMenuItem {
      public ProductInfo Product {
        get;
        private set;
      }

      public EmbeddedProductInfoToolStripMenuItem(ProductInfo product, EventHandler onClick):
        base(product.Title, null, onClick)
      {
        Product = product;
      }
    }
    #endregion

    #region "context menu strips"
    /// <summary>
    /// Snapshot of the Edit menu items taken in Initialize; the Opening and Closed handlers move
    /// these same instances between the two menus.
    /// </summary>
    ToolStripItem[] editToolStripItems;
    ToolStripItem[] trackListToolStripItems;
    /// <summary>
    /// Placeholder kept in the context menu while the real items live in the Edit menu.
    /// </summary>
    ToolStripSeparator contextMenuDummyItem = new ToolStripSeparator();
    #endregion

    public MainDialog()
      : base()
    {
      // Designer setup has to run first because Initialize subscribes to events on the controls it
      // creates.
      InitializeComponent();
      Initialize();

      if (Runtime.IsRunningOnMono) {
        // on mono, some controls are drawn in another size and also some bugs exist.
        ClientSize = new Size(784, 563);
        productSelector.Width = ClientSize.Width;
        splitContainerMain.Size = new Size(784, 486);
        splitContainerMain.SplitterDistance = 300;
      }

      // Runs after the Mono resize so the title reflects the fully initialized state.
      UpdateText(); // update form title text
    }

    void Initialize()
    {
      // logging
      textBoxLog.MaxLength = int.MaxValue;
      // Monospace font at the default size keeps log columns aligned.
      textBoxLog.Font = new Font(FontFamily.GenericMonospace, DefaultFont.SizeInPoints, GraphicsUnit.Point);
      // Starts the 250 ms polling that copies the shared log into the text box.
      timerLog.Start();

      #region "ProductSelector"
      // Product changes flow from the selector into the config and then into the track list, whose
      // ProductChanged event rebuilds the tracks below.
      productSelector.SelectedProductChanged += delegate {
        editingExtractionConfig.Product = productSelector.SelectedProduct;
        trackListView.Product = editingExtractionConfig.Product;
      };
      // Keeps the config and player on the same source path whenever the selector path changes.
      productSelector.BgmSourcePathChanged += delegate {
        editingExtractionConfig.BgmSourcePath = productSelector.BgmSourcePath;
        player.BgmSourcePath = editingExtractionConfig.BgmSourcePath;
      };
      #endregion

      #region "menu - extract"
      // Extract Track is offered only when a track is selected and no extraction is running; the
      // same check runs on selection change.
      toolStripMenuItemExtract.DropDownOpening += delegate {
        toolStripMenuItemTrackList_ExtractTrack.Enabled = toolStripMenuItemExtract_ExtractTrack.Enabled = (trackListView.SelectedTrack != null && !backgroundWorkerExtraction.IsBusy);
      };

      // A new product means new track objects, so the config takes the list's tracks, the tag list
      // is rebuilt from them, and the player is emptied so it does not keep playing a track from
      // the previous product.
      trackListView.ProductChanged += delegate {
        editingExtractionConfig.Tracks = trackListView.Tracks;
        trackTagListView.SetTrackTags(editingExtractionConfig.TrackTags.Values);
        toolStripMenuItemTrackList_ExtractTrack.Enabled = toolStripMenuItemExtract_ExtractTrack.Enabled = false;
        player.Track = null;
        UpdateText();
      };

      // Selecting a row also loads that track into the player, which is what PlayNextTrack later
      // uses as the current position.
      trackListView.SelectedIndexChanged += delegate {
        toolStripMenuItemTrackList_ExtractTrack.Enabled = toolStripMenuItemExtract_ExtractTrack.Enabled = (trackListView.SelectedTrack != null && !backgroundWorkerExtraction.IsBusy);
        player.Track = trackListView.SelectedTrack;
      };
      #endregion

      #region "menu - effect edit"
      // Effect edits make tracks dirty, so the title is refreshed to show the "*".
      trackListView.TrackEffectPropertyChanged += delegate {
        UpdateText();
      };


      // Assigning null first guarantees the next assignment is a change from the current value,
      // even if that product was already set.
      trackListView.Product = null;
      trackListView.Product = productSelector.SelectedProduct;

      #region "effect edit"
      // One menu entry per curve type, in this order; the handler writes the curve to the selected
      // track and does nothing if no track is selected.
      foreach (FadingCurveType fadingCurveType in new FadingCurveType[] {
          FadingCurveType.Linear,
          FadingCurveType.Exponential,
          FadingCurveType.Symmetric,
          FadingCurveType.Asymmetric,
        }) {
        toolStripMenuItemEdit_FadingCurveType.DropDownItems.Add(
          new FadingCurveTypeStripMenuItem(fadingCurveType, delegate (object sender, EventArgs e) {
            if (trackListView.SelectedTrack != null)
              trackListView.SelectedTrack.Effect.SetFadingCurve((sender as FadingCurveTypeStripMenuItem).FadingCurveType, true);
          }));
      }

      toolStripMenuItemEdit_FadingCurveType.DropDownOpening += delegate {
        // Stays null when no track is selected, which leaves every entry unchecked.
        FadingCurveType? fadingCurveType = null;

        if (trackListView.SelectedTrack != null)
          fadingCurveType = trackListView.SelectedTrack.Effect.FadingCurveType;

        foreach (FadingCurveTypeStripMenuItem i in toolStripMenuItemEdit_FadingCurveType.DropDownItems) {
          // The null test is needed because GetValueOrDefault alone would match the enum's default
          // member when nothing is selected.
          i.Checked = (i.FadingCurveType == fadingCurveType.GetValueOrDefault() && fadingCurveType != null);
        }
      };

      // Builds ten entries for repeat counts 0 through 9; larger counts cannot be picked from this
      // menu.
      for (int timesToRepeat = 0; timesToRepeat < 10; timesToRepeat++) {
        toolStripMenuItemEdit_TimesToRepeat.DropDownItems.Add(
          new TimesToRepeatStripMenuItem(timesToRepeat, delegate (object sender, EventArgs e) {
            if (trackListView.SelectedTrack == null)
              return;

            var track = trackListView.SelectedTrack;

            // SetTimesToRepeat is given the track info because the resulting lengths depend on the
            // track's own structure.
            track.Effect.SetTimesToRepeat(track.TrackInfo, (sender as TimesToRepeatStripMenuItem).TimesToRepeat);
          }));
      }

      toolStripMenuItemEdit_TimesToRepeat.DropDownOpening += delegate {
        // Derives the current count from the effect's total length; -1 when nothing is selected
        // matches no entry. A length that matches none of 0 to 9 also leaves all entries
        // unchecked.
        var timesToRepeat = (trackListView.SelectedTrack == null) ? -1
          : trackListView.SelectedTrack.TrackInfo.CalculateRepeatedTimes(trackListView.SelectedTrack.Effect.TotalLength);

        foreach (TimesToRepeatStripMenuItem i in toolStripMenuItemEdit_TimesToRepeat.DropDownItems) {
          i.Checked = (i.TimesToRepeat == timesToRepeat);
        }
      };
      #endregion
      #endregion

      #region "menu - effect edit"
      toolStripMenuItemEdit_CheckAll.Click += delegate {
        trackListView.CheckAll();
      };
      toolStripMenuItemEdit_UncheckAll.Click += delegate {
        trackListView.UncheckAll();
      };
      #endregion

      #region "context menu strips"
      // Both arrays are captured before any moving starts, so they hold the designer's order of
      // each menu.
      editToolStripItems = toolStripMenuItemEdit.DropDownItems.Cast<ToolStripItem>().ToArray();
      trackListToolStripItems = contextMenuStripTrackList.Items.Cast<ToolStripItem>().ToArray();
      // The context menu starts with only the placeholder, since the Edit items currently belong
      // to the menu bar.
      contextMenuStripTrackList.Items.Add(contextMenuDummyItem);

      // A ToolStripItem has a single owner, so adding the Edit items here takes them out of the
      // Edit menu; the Edit menu is cleared first so that move is explicit. Curve and repeat
      // submenus are disabled when no track is selected.
      contextMenuStripTrackList.Opening += delegate {
        var trackSelected = (trackListView.SelectedTrack != null);

        toolStripMenuItemEdit_FadingCurveType.Enabled = trackSelected;
        toolStripMenuItemEdit_TimesToRepeat.Enabled = trackSelected;
        toolStripMenuItemEdit.DropDownItems.Clear();
        contextMenuStripTrackList.Items.Clear();
        contextMenuStripTrackList.Items.AddRange(trackListToolStripItems);
        contextMenuStripTrackList.Items.AddRange(editToolStripItems);
      };
      // Returns the Edit items to the menu bar so the Edit menu has its contents the next time it
      // opens.
      contextMenuStripTrackList.Closed += delegate {
        contextMenuStripTrackList.Items.Clear();
        contextMenuStripTrackList.Items.Add(contextMenuDummyItem);
        toolStripMenuItemEdit.DropDownItems.Clear();
        toolStripMenuItemEdit.DropDownItems.AddRange(editToolStripItems);
      };
      // Mirror image of the context menu handler: pulls the shared items back into the Edit menu
      // and leaves the placeholder in the context menu.
      toolStripMenuItemEdit.DropDownOpening += delegate {
        var trackSelected = (trackListView.SelectedTrack != null);

        toolStripMenuItemEdit_FadingCurveType.Enabled = trackSelected;
        toolStripMenuItemEdit_TimesToRepeat.Enabled = trackSelected;
        contextMenuStripTrackList.Items.Clear();
        contextMenuStripTrackList.Items.Add(contextMenuDummyItem);
        toolStripMenuItemEdit.DropDownItems.Clear();
        toolStripMenuItemEdit.DropDownItems.AddRange(editToolStripItems);
      };
      // After the Edit menu closes, the context menu is filled with its own items followed by the
      // Edit items, so it shows both groups however it is opened next.
      toolStripMenuItemEdit.DropDownClosed += delegate {
        toolStripMenuItemEdit.DropDownItems.Clear();
        contextMenuStripTrackList.Items.Clear();
        contextMenuStripTrackList.Items.AddRange(trackListToolStripItems);
        contextMenuStripTrackList.Items.AddRange(editToolStripItems);
      };
      #endregion

      #region "export"
      // Placeholder child so the Export > Title files entry shows as a submenu before its
      // DropDownOpening fills it.
      toolStripMenuItemFile_Export_TitleFiles.DropDownItems.Add(new ToolStripSeparator());
      #endregion

      #region "recent files"
      // Same idea for Recent files, whose real contents are built when it opens.
      toolStripMenuItemFile_RecentFiles.DropDownItems.Add(new ToolStripSeparator()); // dummy separator
      #endregion

      player.PlayDone += player_PlayDone;
      player.PlayerStatusChanged += player_PlayerStatusChanged;
      player.PrevButtonClick += new EventHandler(player_PrevButtonClick);
      player.NextButtonClick += new EventHandler(player_NextButtonClick);

      // The Abort entries start hidden and the Extract entries enabled.
      SetControlStateToNotExtracting();

      // Runs last among the setup steps, after every handler above is attached, so the first
      // config is pushed through them.
      InitializeProducts();

      initialized = true;
    }

    void InitializeProducts()
    {
      // The first product becomes the default, so at least one product must be available.
      var products = ThbgmExtractor.Products.ToArray();

      productSelector.SetProducts(products);

      var defaultProduct = products[0];

      var config = new ExtractionConfig();

      config.Product = defaultProduct;
      // The source path starts at the product's installed or default location.
      config.BgmSourcePath = defaultProduct.InstalledOrDefaultBgmSourcePath;

      // setTracks is false, so the track list generates tracks for the product and the config
      // takes them.
      SetExtractionConfig(config, false);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // Window state is restored at load and stored in OnFormClosing.
      Config.MainDialogState.Restore(this);
    }

    /// <summary>
    /// Set by ExtractOnShown, which must be called before the form is shown so OnShown sees it.
    /// </summary>
    bool doExtractOnShown;

    public void ExtractOnShown(ExtractionConfig extractionConfig)
    {
      // Loads the tracks from the given config instead of generating new ones.
      SetExtractionConfig(extractionConfig, true);
      doExtractOnShown = true;
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      if (doExtractOnShown) {
        // The config came from outside rather than from a saved file, so it is marked dirty and
        // closing will prompt to save it.
        IsEditingExtractionConfigDirty = true;

        ExtractWithEditingConfig();
      }
      else {
        // Clears whatever dirtiness the setup steps produced, so a fresh window opens without "*".
        ClearEditingExtractionConfigDirtiness();
      }
    }

    void toolStripMenuItemFile_Quit_Click(object sender, EventArgs e)
    {
      Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      // Stored before the checks below, so it is saved even if the close is then cancelled.
      Config.MainDialogState.Store(this);

      try {
        // Only a user close asks about running work or unsaved changes; other close reasons skip
        // both prompts.
        if (e.CloseReason == CloseReason.UserClosing) {// request close app
          if (backgroundWorkerExtraction.IsBusy) { // if extraction was started
            if (MessageBox.Show(this,
                                ThbgmExtractor.GetText("MessageBox_OnClosingAbortExtraction"),
                                Application.ProductName,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button2) != DialogResult.Yes) {
              // Any answer other than Yes keeps the window open and leaves the extraction running.
              e.Cancel = true;
              return;
            }
            else {
              backgroundWorkerExtraction.CancelAsync();
              // The worker reaches the UI through Invoke and its completion is delivered on this
              // thread, so messages must be pumped while waiting; sleeping alone would block work
              // that can only run here.
              while (backgroundWorkerExtraction.IsBusy) {
                Application.DoEvents();
                Thread.Sleep(250);
              }
            }
          }

          // Shows the save prompt for both tracks and settings; Cancel or a failed save keeps the
          // window open.
          e.Cancel = !CheckAndConfirmSaveExtractionConfig(true, false);
        }
      }
      finally {
        base.OnFormClosing(e);
      }
    }

    void UpdateText()
    {
      UpdateText(null);
    }

    void UpdateText(string extractionProgress)
    {
      // Example: a clean config with one edited track gives "*", as does a changed output
      // directory with no edited tracks.
      string dirty = (IsEditingExtractionConfigDirty || editingExtractionConfig.AreAnyTracksDirty) ? "*" : string.Empty;
      string text = null;

      if (string.IsNullOrEmpty(extractionProgress)) {
        // While playing, the title starts with the track number and title, with a note sign only
        // when not paused. For example, track 3 playing and unpaused gives "♫ 3.<title> - <config
        // path or product title>".
        text = ((player != null && player.IsPlaying) ? string.Format("{0}{1}.{2} - ", player.IsPausing ? string.Empty : "♫ ", player.Track.TrackInfo.TrackNumber, player.Track.TrackInfo.Title) : string.Empty)
          + (CurrentConfigFilePath ?? productSelector.SelectedProduct.Title);
      }
      else {
        // During extraction the progress string replaces the player and file parts.
        text = extractionProgress;
      }

      this.Text = string.Format("{0} - {1}{2}",
                                text,
                                ThbgmExtractor.GetText("ThbgmExtractor"),
                                dirty);
    }

    void toolStripMenuItemEdit_EditEffectsCollective_Click(object sender, EventArgs e)
    {
      // The callback gets a dialog prepared from the stored defaults.
      Config.CollectiveEffectEditDefaults.OpenConfigAppliedDialog((CollectiveEffectEditDialog dialog) => {
        // OK ends any in-place edit in the list before the bulk change; any other result puts the
        // list back into edit mode and applies nothing.
        if (dialog.ShowDialog(this) == DialogResult.OK) {
          trackListView.CancelEdit();
        }
        else {
          trackListView.EnterEdit();
          return;
        }

        // Applies to every track in the list, checked or not; the curve is set first, then lengths
        // by the chosen basis.
        foreach (Track item in trackListView.Tracks) {
          item.Effect.SetFadingCurve(dialog.FadingCurveType, dialog.FadingCurveCoefficient, true);

          switch (dialog.EffectLengthBasis) {
            case EffectLengthBasis.Length:
              item.Effect.SetLength(dialog.FadingStart, dialog.FadingLength, dialog.TrailingSilenceLength);
              break;
            case EffectLengthBasis.TotalLength:
              item.Effect.SetTotalLength(dialog.TotalLength, dialog.FadingLength, dialog.TrailingSilenceLength);
              break;
            case EffectLengthBasis.TimesToRepeat:
              // The repeat basis depends on each track's own info, so the same repeat count gives
              // different lengths per track.
              item.Effect.SetLength(item.TrackInfo, dialog.TimesToRepeat, dialog.FadingLength, dialog.FadingOffset, dialog.TrailingSilenceLength);
              break;
          }
        }

        // Switches to the Effects tab so the results are visible.
        tabControlTracks.SelectedTab = tabPageEffects;
      });
    }

    void toolStripMenuItemEdit_EditTagsCollective_Click(object sender, EventArgs e)
    {
      Config.TrackFormatInfoDefaults.OpenConfigAppliedCollectiveTrackTagEditDialog((CollectiveTrackTagEditDialog dialog) => {
        // The dialog works on a clone, so editing there does not touch the config unless OK is
        // pressed, and the result is cloned back.
        dialog.TrackFormatInfo = editingExtractionConfig.TrackFormatInfo.Clone();
        dialog.OutputFileName = editingExtractionConfig.DefaultOutputFileName;

        // Default values come from the selected track, otherwise from the product's first track,
        // or none when there is no product.
        if (trackListView.SelectedTrack == null) {
          if (editingExtractionConfig.Product == null)
            dialog.TrackForDefaults = null;
          else
            dialog.TrackForDefaults = editingExtractionConfig.Product.Tracks[0];
        }
        else {
          dialog.TrackForDefaults = trackListView.SelectedTrack.TrackInfo;
        }

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        editingExtractionConfig.TrackFormatInfo = dialog.TrackFormatInfo.Clone();
        editingExtractionConfig.DefaultOutputFileName = dialog.OutputFileName;

        // Overwrites these tag fields on every track and leaves the rest, such as titles,
        // unchanged.
        foreach (TrackTag tag in editingExtractionConfig.TrackTags.Values) {
          tag.OutputFileName = dialog.OutputFileName;
          tag.Album = dialog.Album;
          tag.Performers = dialog.Performers;
          tag.AlbumArtists = dialog.AlbumArtists;
          tag.Composers = dialog.Composers;
          tag.Genres = dialog.Genres;
          tag.Comment = dialog.Comment;
        }

        tabControlTracks.SelectedTab = tabPageTags;

        // Tag edits count as config dirtiness, not track dirtiness.
        IsEditingExtractionConfigDirty = true;
      });
    }

    void toolStripMenuItemFile_RecentFiles_Clear_Click(object sender, EventArgs e)
    {
      Config.RecentFiles.ClearExtractionConfigFiles();
    }

    void toolStripMenuItemFile_ReloadTitleFiles_Click(object sender, EventArgs e)
    {
      // Reloading replaces the product objects, so unsaved work is offered for saving first and
      // the reload is refused during extraction.
      if (!CheckAndConfirmSaveExtractionConfig(true, true)) // check/save and cancel current extration
        return;

      // Whatever the user chose in the prompt, the current edits are then discarded.
      ClearEditingExtractionConfigDirtiness(); // discard current extraction cofig

      ThbgmExtractor.ReloadProductInfoes(); // reloading products

      var sb = new StringBuilder();

      // Only titles loaded from files are listed; embedded products are left out.
      foreach (var product in ThbgmExtractor.Products) {
        if (!product.IsEmbedded) {
          sb.AppendLine(product.Title);
        }
      }

      if (sb.Length == 0) {
        sb.Append(ThbgmExtractor.GetText("MessageBox_ReloadTitleFiles_NoFilesAvailable"));
      }
      else {
        // The heading goes in front of the list only when at least one title was found.
        sb.Insert(0, ThbgmExtractor.GetText("MessageBox_ReloadTitleFiles_Available") + Environment.NewLine + Environment.NewLine);
      }

      MessageBox.Show(this, sb.ToString(), ThbgmExtractor.GetText("MessageBox_ReloadTitleFiles_Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);

      // Rebuilds the selector and resets to the first product, which also replaces the track list.
      InitializeProducts();
    }

    void toolStripMenuItemFile_ReloadEncoderConfigFile_Click(object sender, EventArgs e)
    {
      // Unlike the title reload this does not touch the edited config, so no save prompt is
      // needed.
      ThbgmExtractor.ReloadEncoderConfig(); // reloading encoder config file

      var sb = new StringBuilder();

      foreach (var config in ThbgmExtractor.EncoderConfigs) {
        // The empty placeholder config is left out of the list.
        if (config == EncoderConfig.Empty)
          continue;

        sb.AppendLine(config.Name);
      }

      if (sb.Length == 0) {
        sb.Append(ThbgmExtractor.GetText("MessageBox_ReloadEncoderConfigFile_NoEncodersAvailable"));
      }
      else {
        sb.Insert(0, ThbgmExtractor.GetText("MessageBox_ReloadEncoderConfigFile_Available") + Environment.NewLine + Environment.NewLine);
      }

      // The caption format takes the encoder config file name.
      MessageBox.Show(this, sb.ToString(), ThbgmExtractor.GetText("MessageBox_ReloadEncoderConfigFile_Caption", EncoderConfig.ConfigFileName), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    void toolStripMenuItemHelp_About_Click(object sender, EventArgs e)
    {
      using (var dialog = new AboutDialog()) {
        dialog.ShowDialog(this);
      }
    }

    void toolStripMenuItemFile_Open_BmgSource_Click(object sender, EventArgs e)
    {
      productSelector.ShowChangeBgmSourcePathDialog();
    }

    void toolStripMenuItemFile_Open_ExtractionConfig_Click(object sender, EventArgs e)
    {
      using (var dialog = new OpenFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("ExtractionConfigFile"), "*" + ExtractionConfig.FileExtension},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        // FileDialog.FilterIndex is 1-based; 0 is set here as in the other dialogs.
        dialog.FilterIndex = 0;
        dialog.FileName = CurrentConfigFilePath;
        // Starts in the folder of the current config file when there is one, otherwise in the
        // working directory.
        dialog.InitialDirectory = string.IsNullOrEmpty(CurrentConfigFilePath) ? Environment.CurrentDirectory : Path.GetDirectoryName(CurrentConfigFilePath);
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        // Loads as persistent, so the path becomes current and joins the recent list.
        LoadExtractionConfig(dialog.FileName, true);
      }
    }

    void toolStripMenuItemFile_SaveExtractionConfigAs_Click(object sender, EventArgs e)
    {
      SaveExtractionConfigAs();
    }

    void toolStripMenuItemFile_SaveExtractionConfig_Click(object sender, EventArgs e)
    {
      SaveExtractionConfig();
    }

    void toolStripMenuItemFile_RecentFiles_DropDownOpening(object sender, EventArgs e)
    {
      // Rebuilt on every opening so it reflects the recent files list at that moment.
      toolStripMenuItemFile_RecentFiles.DropDownItems.Clear();

      bool containsRecentFile = false;

      foreach (var file in Config.RecentFiles.GetExtractionConfigFiles()) {
        containsRecentFile = true;
        toolStripMenuItemFile_RecentFiles.DropDownItems.Add(new ExtractionConfigFileStripMenuItem(file,
                                                                                                  (se, eargs) => LoadExtractionConfig((se as ExtractionConfigFileStripMenuItem).File, true)));
      }

      if (containsRecentFile) {
        // The separator is added only when files are listed.
        toolStripMenuItemFile_RecentFiles.DropDownItems.Add(toolStripMenuItemFile_RecentFiles_Separator); // insert separator
        toolStripMenuItemFile_RecentFiles_Clear.Enabled = true;
      }
      else {
        toolStripMenuItemFile_RecentFiles_Clear.Enabled = false;
      }

      // Clear is always present, disabled when there is nothing to clear.
      toolStripMenuItemFile_RecentFiles.DropDownItems.Add(toolStripMenuItemFile_RecentFiles_Clear);
    }

    /// <summary>
    /// Check whether current ExtractionConfig is modified.
    /// </summary>
    /// <returns>If editing ExtractionConfig isn't dirty, or current ExtractionConfig has saved successfully, then return true. Otherwise return false.</returns>
    bool CheckAndConfirmSaveExtractionConfig(bool checkAllConfig, bool checkExtracting)
    {
      // During setup the config is being built, so there is nothing the user could lose yet.
      if (!initialized)
        return true; // nothing to do

      // cannot do while extracing
      if (checkExtracting && backgroundWorkerExtraction.IsBusy) {
        MessageBox.Show(this,
                        ThbgmExtractor.GetText("MessageBox_ExtractionProceeding"),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
        return false;
      }

      // checkAllConfig false, as used on a product switch, looks only at track edits and ignores
      // other setting changes.
      if (!editingExtractionConfig.AreAnyTracksDirty && !(checkAllConfig && IsEditingExtractionConfigDirty)) // when all of track effects (and config) is not modified...
        return true;

      switch (MessageBox.Show(this,
                              ThbgmExtractor.GetText("MessageBox_CheckAndConfirmSaveExtractionConfig"),
                              Application.ProductName,
                              MessageBoxButtons.YesNoCancel,
                              MessageBoxIcon.Question,
                              MessageBoxDefaultButton.Button1)) {
        case DialogResult.Yes:
          // Yes continues only if the save completed; cancelling the Save As dialog counts as
          // refusal.
          return (SaveExtractionConfig() == DialogResult.OK);
        case DialogResult.No:
          // No continues and lets the caller discard the changes.
          return true; // modification is discarded.
        default:
          return false;
      }
    }

    /// <summary>
    /// persistent false, used when importing, loads the settings without making the file current or
    /// adding it to the recent list; either way the result is marked clean.
    /// </summary>
    public bool LoadExtractionConfig(string path, bool persistent)
    {
      try {
        // The prompt runs inside try, so a refusal returns false without any error box.
        if (!CheckAndConfirmSaveExtractionConfig(true, true))
          return false;

        // setTracks is true, so the track effects come from the file.
        SetExtractionConfig(ExtractionConfig.LoadFrom(path), true);

        if (persistent)
          CurrentConfigFilePath = path;

        IsEditingExtractionConfigDirty = false;

        if (persistent)
          Config.RecentFiles.AddExtractionConfigFile(path);

        return true;
      }
      catch (InvalidDataException e) {
        // The box shows the inner exception's message, so this path expects the
        // InvalidDataException to carry one.
        MessageBox.Show(this,
                        ThbgmExtractor.GetText("MessageBox_LoadExtractionConfig_InvalidDataException", e.InnerException.Message),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
        Console.Error.WriteLine(e);
      }
      catch (NotSupportedException) {
        MessageBox.Show(this,
                        ThbgmExtractor.GetText("MessageBox_LoadExtractionConfig_NotSupportedException"),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }

      // Reached only after an error box.
      return false;
    }

    /// <summary>
    /// Makes newExtractionConfig the edited instance: first pushes its product, path and tracks
    /// into the controls, then attaches the handlers that tie later product and path changes to the
    /// save prompt.
    /// </summary>
    void SetExtractionConfig(ExtractionConfig newExtractionConfig, bool setTracks)
    {
      #region "eventhandlers"
      // property setter
      PropertyChangingEventHandler extractionConfigChangingHandler =
        delegate (object sender, PropertyChangingEventArgs e) {
          // The changing handler sees the old value; it runs before the property is set.
          ExtractionConfig config = sender as ExtractionConfig;

          if (e.PropertyName == "BgmSourcePath") {
            // Records the path about to be replaced, since clearing the selector below will
            // overwrite the config's path.
            lastBgmSourcePath = config.BgmSourcePath;

            return;
          }
          if (e.PropertyName == "Product") {
            // A path that is empty or still the old product's default is cleared, so the changed
            // handler can fill in the new product's default; a custom path is kept.
            if (string.IsNullOrEmpty(productSelector.BgmSourcePath)
                || productSelector.BgmSourcePath == config.Product.InstalledOrDefaultBgmSourcePath) {
              productSelector.BgmSourcePath = string.Empty;
            }

            // Clearing the selector passed an empty path back into the config; this restores the
            // previous path so a refusal leaves the config as it was.
            config.BgmSourcePath = lastBgmSourcePath;

            if (CheckAndConfirmSaveExtractionConfig(false, true)) {
              // Example: product A with A's default path, user picks B: the selector was cleared,
              // the config gets the empty path, then the changed handler sets B's default, which
              // flows back through BgmSourcePathChanged.
              config.BgmSourcePath = productSelector.BgmSourcePath; // compensate BgmSourcePath property     
              // A config for another product no longer matches the loaded file, so Save will ask
              // for a name.
              CurrentConfigFilePath = null;
            }
            else {
              // Refused: the selector goes back to the product still in the config, since the
              // change has not been applied yet.
              productSelector.SelectedProduct = config.Product; // select original product
              productSelector.BgmSourcePath = config.BgmSourcePath;
              player.BgmSourcePath = config.BgmSourcePath;
              ((CancellablePropertyChangingEventArgs)e).Cancel = true; // cancel
            }
          }
        };

      PropertyChangedEventHandler extractionConfigChangedHandler =
        delegate (object sender, PropertyChangedEventArgs e) {
          ExtractionConfig config = sender as ExtractionConfig;

          if (e.PropertyName == "Product") {
            // Runs after the product is applied; an empty selector path is replaced by the new
            // product's installed or default path.
            if (string.IsNullOrEmpty(productSelector.BgmSourcePath)) {
              productSelector.BgmSourcePath = config.Product.InstalledOrDefaultBgmSourcePath;
            }
          }

          // Any config property change refreshes the title.
          UpdateText();
        };
      #endregion
      editingExtractionConfig.PropertyChanging -= extractionConfigChangingHandler; // detach event handlers when setting from config
      editingExtractionConfig.PropertyChanged -= extractionConfigChangedHandler;

      // These selector assignments raise the selector events, which write into the config still
      // referenced by the field, because the swap happens only below.
      productSelector.SelectedProduct = newExtractionConfig.Product;
      productSelector.BgmSourcePath = newExtractionConfig.BgmSourcePath;

      // true keeps the tracks stored in the new config; false lets the list build fresh tracks for
      // the product and gives them to the config.
      if (setTracks) {
        trackListView.SetProductAndTracks(newExtractionConfig.Product, newExtractionConfig.Tracks);
      }
      else {
        trackListView.Product = newExtractionConfig.Product;
        newExtractionConfig.Tracks = trackListView.Tracks;
      }

      trackTagListView.SetTrackTags(newExtractionConfig.TrackTags.Values);

      // Handlers are attached only after the controls are loaded, so loading itself does not start
      // the product-switch logic.
      editingExtractionConfig = newExtractionConfig;
      editingExtractionConfig.PropertyChanging += extractionConfigChangingHandler;
      editingExtractionConfig.PropertyChanged += extractionConfigChangedHandler;
    }

    void ClearEditingExtractionConfigDirtiness()
    {
      // Clears the tracks' dirty state so AreAnyTracksDirty becomes false; together with the flag
      // this removes the "*".
      editingExtractionConfig.ClearTracks();

      IsEditingExtractionConfigDirty = false;
    }

    DialogResult SaveExtractionConfig()
    {
      // With no known file, Save behaves as Save As, including its possible cancel result.
      if (string.IsNullOrEmpty(CurrentConfigFilePath))
        return SaveExtractionConfigAs();

      editingExtractionConfig.Save(CurrentConfigFilePath);

      ClearEditingExtractionConfigDirtiness();

      return DialogResult.OK;
    }

    DialogResult SaveExtractionConfigAs()
    {
      using (var dialog = new SaveFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("ExtractionConfigFile"), "*" + ExtractionConfig.FileExtension},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        // Default name: the product title plus the config extension, with invalid file name
        // characters removed, in the working directory.
        var name = string.IsNullOrEmpty(CurrentConfigFilePath) ? Path.Combine(Environment.CurrentDirectory,
                                                                              PathUtils.RemoveInvalidFileNameChars(productSelector.SelectedProduct.Title + ExtractionConfig.FileExtension))
                                                               : CurrentConfigFilePath;
        dialog.FilterIndex = 0;
        dialog.FileName = name;
        dialog.InitialDirectory = Path.GetDirectoryName(name);
        dialog.RestoreDirectory = true;

        var result = dialog.ShowDialog(this);

        if (result == DialogResult.OK) {
          // The path is set before saving, so the title shows the new name.
          CurrentConfigFilePath = dialog.FileName;
          editingExtractionConfig.Save(dialog.FileName);

          Config.RecentFiles.AddExtractionConfigFile(dialog.FileName);

          ClearEditingExtractionConfigDirtiness();
        }

        // The dialog result lets CheckAndConfirmSaveExtractionConfig tell a completed save from a
        // cancel.
        return result;
      }
    }

    void toolStripMenuItemFile_ExportTitleFile_DropDownOpening(object sender, EventArgs e)
    {
      // Rebuilt on each opening; the placeholder added in Initialize is removed here.
      toolStripMenuItemFile_Export_TitleFiles.DropDownItems.Clear();

      // Only embedded products are offered, since titles from files already exist on disk.
      foreach (var product in ThbgmExtractor.Products) {
        if (product.IsEmbedded) {
          toolStripMenuItemFile_Export_TitleFiles.DropDownItems.Add(new EmbeddedProductInfoToolStripMenuItem(product,
                                                                                                             toolStripMenuItemFile_Export_TitleFile_EmbeddedProductInfo_Click));
        }
      }
    }

    void toolStripMenuItemFile_Export_TitleFile_EmbeddedProductInfo_Click(object sender, EventArgs e)
    {
      var tsmi = sender as EmbeddedProductInfoToolStripMenuItem;

      // Ignores clicks from any other kind of item.
      if (tsmi == null)
        return;

      ExportTitleFile(tsmi.Product);
    }

    void toolStripMenuItemFile_Export_THxxBGMFadeoutSettings_Click(object sender, EventArgs e)
    {
      ExportTHxxBGMFadeoutSettings();
    }

    void toolStripMenuItemFile_Import_ThplayApplicationConfig_Click(object sender, EventArgs e)
    {
      ImportThplayApplicationConfig();
    }

    void toolStripMenuItemFile_Import_THxxBGMFadeoutSettings_Click(object sender, EventArgs e)
    {
      ImportTHxxBGMFadeoutSettings();
    }

    void toolStripMenuItemFile_Import_THxxBGMSettings_Click(object sender, EventArgs e)
    {
      ImportTHxxBGMSettings();
    }

    void ExportTitleFile(ProductInfo product)
    {
      using (var dialog = new SaveFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {Texts.GetText("ProductInfoFile"), "*.txt"},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        dialog.FilterIndex = 0;
        // Default name is "titles_" plus the product prefix plus ".txt".
        dialog.FileName = Path.Combine(Environment.CurrentDirectory, string.Format("titles_{0}.txt", product.Prefix));
        dialog.InitialDirectory = Environment.CurrentDirectory;
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        product.Save(dialog.FileName);
      }
    }

    void ExportTHxxBGMFadeoutSettings()
    {
      // An empty GUID means the product has no settings identity for this format, so export is
      // refused.
      if (editingExtractionConfig.Product.THxxBGMProductGuid == Guid.Empty) {
        MessageBox.Show(this,
                        ThbgmExtractor.GetText("MessageBox_ExportTHxxBGMFadeoutSettings_THxxBGMUnsupportedProduct", editingExtractionConfig.Product.Title),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
        return;
      }

      using (var dialog = new SaveFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("THxxBGMFadeoutSettingsFile"), "*" + ExtractionConfig.THxxBGMFadeoutSettingsFileExtension},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        dialog.FilterIndex = 0;
        // Default file name is the product GUID in uppercase "D" form, with hyphens, plus the
        // fadeout settings extension.
        dialog.FileName = Path.Combine(Environment.CurrentDirectory,
                                       string.Format("{0}{1}", editingExtractionConfig.Product.THxxBGMProductGuid.ToString("D").ToUpperInvariant(), ExtractionConfig.THxxBGMFadeoutSettingsFileExtension));
        dialog.InitialDirectory = Environment.CurrentDirectory;
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        try {
          // Any failure is written to stderr and reported with a generic box.
          editingExtractionConfig.SaveAsTHxxBGMFadeoutSettings(dialog.FileName);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ExportTHxxBGMFadeoutSettings_ExportDone", dialog.FileName),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ExportTHxxBGMFadeoutSettings_ExportFailed"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
    }

    void ImportThplayApplicationConfig()
    {
      using (var dialog = new OpenFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("ThplayApplicationConfigFile"), Thplay.ApplicationConfigFileName},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        dialog.FilterIndex = 0;
        dialog.FileName = Thplay.ApplicationConfigFileName;
        // Import dialogs open on the desktop, unlike exports, which use the working directory.
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        try {
          // Imports into the application's settings, not into the edited config.
          Thplay.ImportApplicationConfig(dialog.FileName);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportThplayApplicationConfig_ImportDone",
                                                      dialog.FileName),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportThplayApplicationConfig_ImportFailed"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
    }

    void ImportTHxxBGMFadeoutSettings()
    {
      using (var dialog = new OpenFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("THxxBGMFadeoutSettingsFile"), "*" + ExtractionConfig.THxxBGMFadeoutSettingsFileExtension},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        dialog.FilterIndex = 0;
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        try {
          // Loaded as non-persistent, so it replaces the edited settings without becoming the
          // current file or a recent file.
          if (!LoadExtractionConfig(dialog.FileName, false))
            return; // the error is shown, or the user cancelled

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportTHxxBGMFadeoutSettings_ImportDone", dialog.FileName),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportTHxxBGMFadeoutSettings_ImportFailed"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
    }

    void ImportTHxxBGMSettings()
    {
      using (var dialog = new OpenFileDialog()) {
        dialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {ThbgmExtractor.GetText("THxxBGMSettingsFile"), THxxBGM.THxxBGMSettingsFileName},
          new string[] {Texts.GetText("AllFiles"), "*.*"}});
        dialog.FilterIndex = 0;
        dialog.FileName = THxxBGM.THxxBGMSettingsFileName;
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        dialog.RestoreDirectory = true;

        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;

        try {
          // Like the Thplay import, this does not change the edited config.
          THxxBGM.ImportTHxxBGMSettings(dialog.FileName);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportTHxxBGMSettings_ImportDone",
                                                 dialog.FileName),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ImportTHxxBGMSettings_ImportFailed"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
    }

    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      base.OnDragEnter(drgevent);

      // file dropping
      if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
        drgevent.Effect = DragDropEffects.All;
      else
        drgevent.Effect = DragDropEffects.None;
    }

    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      try {
        var files = drgevent.Data.GetData(DataFormats.FileDrop, false) as string[];

        // Only the first dropped file is used.
        if (files.Length == 0)
          return;

        // A file with the config extension is loaded as a config; anything else is taken as a BGM
        // source path.
        if (PathUtils.AreExtensionEqual(files[0], ExtractionConfig.FileExtension))
          LoadExtractionConfig(files[0], true);
        else
          productSelector.SetBgmSourcePath(files[0], true);
      }
      catch {
      }
      finally {
        // Any exception above, including a failed cast of the drop data, is swallowed, but the
        // base handler still runs.
        base.OnDragDrop(drgevent);
      }
    }

    void toolStripMenuItemExtract_ExtractTrack_Click(object sender, EventArgs e)
    {
      ExtractSelectedTrack();
    }

    void toolStripMenuItemTrackList_ExtractTrack_Click(object sender, EventArgs e)
    {
      ExtractSelectedTrack();
    }

    void ExtractSelectedTrack()
    {
      var track = trackListView.SelectedTrack;

      if (track == null)
        return;

      // Works on a clone limited to the selected track, so the edited config keeps its full track
      // list.
      var config = editingExtractionConfig.Clone();
      config.Tracks = Array.AsReadOnly(new Track[] {track});
      // true makes the dialog work in single-track mode and skips the overwrite check.
      ConfigureAndExtract(config, true);
    }

    void toolStripMenuItemExtract_Extract_Click(object sender, EventArgs e)
    {
      ExtractWithEditingConfig();
    }

    void ExtractWithEditingConfig()
    {
      // Passes the edited instance itself, so the run uses its current tracks.
      ConfigureAndExtract(editingExtractionConfig, false);
    }

    internal void FocusBgmSourcePath()
    {
      productSelector.Focus();
      productSelector.FocusBgmSourcePath();
    }

    void ConfigureAndExtract(ExtractionConfig baseConfig, bool extractSingleTrack)
    {
      if (backgroundWorkerExtraction.IsBusy) {
        MessageBox.Show(this,
                        ThbgmExtractor.GetText("MessageBox_ExtractionProceeding"),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
        return;
      }

      // Checks for the file before opening the options dialog; an empty path and a missing file
      // get different messages.
      if (!File.Exists(baseConfig.BgmSourcePath)) {
        var message = string.IsNullOrEmpty(baseConfig.BgmSourcePath)
          ? ThbgmExtractor.GetText("MessageBox_CheckAndAlertBmgSourceExistence_BgmSourceNotSet")
          : ThbgmExtractor.GetText("MessageBox_CheckAndAlertBmgSourceExistence_BgmSourceNotFound", baseConfig.BgmSourcePath);

        MessageBox.Show(this,
                        message,
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
        // Moves focus to the path box so the user can fix it.
        productSelector.Focus();
        productSelector.FocusBgmSourcePath();

        return;
      }

      using (var dialog = new ExtractionConfigDialog(baseConfig)) {
        // Output-related changes in the dialog are copied back to the edited config and mark it
        // dirty, even if the user then cancels the extraction; other properties are not copied
        // back.
        dialog.Config.PropertyChanged += (sender, e) => {
          var changedConfig = sender as ExtractionConfig;

          switch (e.PropertyName) {
            case "OutputDirectory":
              editingExtractionConfig.OutputDirectory = changedConfig.OutputDirectory;
              IsEditingExtractionConfigDirty = true;
              break;

            case "EncoderConfig":
              editingExtractionConfig.EncoderConfig = changedConfig.EncoderConfig;
              IsEditingExtractionConfigDirty = true;
              break;

            case "SaveSourceAfterEncode":
              editingExtractionConfig.SaveSourceAfterEncode = changedConfig.SaveSourceAfterEncode;
              IsEditingExtractionConfigDirty = true;
              break;

            case "EnableTagging":
              editingExtractionConfig.EnableTagging = changedConfig.EnableTagging;
              IsEditingExtractionConfigDirty = true;
              break;

            case "TagFormat":
              editingExtractionConfig.TagFormat = changedConfig.TagFormat;
              IsEditingExtractionConfigDirty = true;
              break;

            case "PlaylistFormat":
              editingExtractionConfig.PlaylistFormat = changedConfig.PlaylistFormat;
              IsEditingExtractionConfigDirty = true;
              break;

            case "PlaylistPath":
              editingExtractionConfig.PlaylistPath = changedConfig.PlaylistPath;
              IsEditingExtractionConfigDirty = true;
              break;
          }
        };

        // A false result means the user cancelled the options.
        if (!dialog.ConfigureExtraction(this, extractSingleTrack))
          return;

        var config = dialog.Config;

        // The chosen options become the defaults for later runs.
        Config.ExtractionConfigDefaults.Store(config);

        // confirm to overwrite all
        if (!extractSingleTrack && !CheckAndConfirmOverwriteFiles(ExtractBackgroundWorker.GetOutputFilePaths(config)))
          return;

        // create output directory
        Directory.CreateDirectory(config.OutputDirectory);

        // create playlist directory if playlista format is used.
        if (config.PlaylistFormat != null)
          Directory.CreateDirectory(Path.GetDirectoryName(config.PlaylistPath));

        // start extraction
        trackListView.ShowExtractProgressColumn();
        // The chosen config is the worker argument; controls are switched to the extracting state
        // from DoWork.
        backgroundWorkerExtraction.RunWorkerAsync(config);
      }
    }

    /// <summary>
    /// Check whether all of files will be overwritten.
    /// </summary>
    /// <returns>if no files will be overwritten or user admits, then return true. otherwise return false.</returns>
    bool CheckAndConfirmOverwriteFiles(IEnumerable<string> files)
    {
      bool fileExists = false;

      // Stops at the first existing file; one is enough to prompt.
      foreach (var file in files) {
        if (File.Exists(file)) {
          fileExists = true;
          break;
        }
      }

      if (!fileExists) {
        return true; // no files will be overwritten, continue
      }

      // The default button is No, so pressing Enter keeps existing files.
      if (MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_CheckAndConfirmOverwriteFiles"),
                          Application.ProductName,
                          MessageBoxButtons.YesNo,
                          MessageBoxIcon.Question,
                          MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
        return true;
      }
      else {
        return false;
      }
    }

    void toolStripMenuItemTrackList_AbortExtraction_Click(object sender, EventArgs e)
    {
      AbortExtraction();
    }

    void toolStripMenuItemExtract_Abort_Click(object sender, EventArgs e)
    {
      AbortExtraction();
    }
    #region "extraction"
    void AbortExtraction()
    {
      // Nothing is done when no extraction is running.
      if (!backgroundWorkerExtraction.IsBusy)
        return;

      // Only requests cancellation; the worker stops later and RunWorkerCompleted reports it.
      backgroundWorkerExtraction.CancelAsync();
    }

    void SetControlStateToNotExtracting()
    {
      // Callable from any thread; off the UI thread it re-enters itself through Invoke, which
      // waits for the UI thread.
      if (InvokeRequired)
        Invoke((MethodInvoker)delegate { SetControlStateToNotExtracting(); });
      else
        SetExtractionControlState(false);
    }

    void SetControlStateToExtracting()
    {
      if (InvokeRequired)
        Invoke((MethodInvoker)delegate { SetControlStateToExtracting(); });
      else
        SetExtractionControlState(true);
    }

    void SetExtractionControlState(bool extracting)
    {
      productSelector.Enabled = !extracting;

      // Extract entries are disabled during extraction, and the Abort entries are shown only then.
      toolStripMenuItemExtract_Extract.Enabled = toolStripMenuItemExtract_ExtractTrack.Enabled = toolStripMenuItemTrackList_ExtractTrack.Enabled = !extracting;
      toolStripMenuItemExtract_Abort.Visible = toolStripMenuItemTrackList_AbortExtraction.Visible = extracting;
    }

    void backgroundWorkerExtraction_DoWork(object sender, DoWorkEventArgs e)
    {
      // DoWork runs on a worker thread, so this goes through Invoke and blocks until the UI thread
      // applies the change.
      SetControlStateToExtracting();
    }

    void backgroundWorkerExtraction_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Per-track progress is checked first, so an object of both types counts as track progress.
      if (e.UserState is ExtractBackgroundWorker.IExtractTrackProgress) {
        var track = (ExtractBackgroundWorker.IExtractTrackProgress)e.UserState;

        trackListView.UpdateExtractProgress(track);
      }
      else if (e.UserState is ExtractBackgroundWorker.IExtractProgress) {
        var progress = (ExtractBackgroundWorker.IExtractProgress)e.UserState;

        trackListView.UpdateExtractProgress(progress);

        // Example: 3 succeeded, 1 failed, 10 total gives "[4/10] <status>" in the title.
        UpdateText(string.Format("[{0}/{1}] {2}",
                                 progress.SucceededCount + progress.FailedCount,
                                 progress.TotalCount,
                                 progress.StatusText));
      }
    }

    void backgroundWorkerExtraction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      try {
        // Errors are checked before cancellation, and both show only a message.
        if (e.Error != null) {
          Console.Error.WriteLine(e.Error);

          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ExtractionFinished_AbortedByError"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information,
                          MessageBoxDefaultButton.Button1);
        }
        else if (e.Cancelled) {
          MessageBox.Show(this,
                          ThbgmExtractor.GetText("MessageBox_ExtractionFinished_Aborted"),
                          Application.ProductName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information,
                          MessageBoxDefaultButton.Button1);
        }
        else {
          // The result is expected to be the config that was run, used for its output directory.
          var config = e.Result as ExtractionConfig; // get the ExtractionParameter passed from main thread

          // confirm to open output directory with FileManager
          if (MessageBox.Show(this,
                              ThbgmExtractor.GetText("MessageBox_ExtractionFinished_ConfirmOpenOutputDirectory"),
                              Application.ProductName,
                              MessageBoxButtons.YesNo,
                              MessageBoxIcon.Question,
                              MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
            try {
              // Failure to open the folder is ignored.
              FileManager.Browse(config.OutputDirectory); // select file manager and open directory
            }
            catch {
            }
          }
        }

        // Runs in every outcome, then the title drops the progress text.
        trackListView.HideExtractProgressColumn();

        UpdateText();
      }
      finally {
        // In finally so the menus come back even if a message box or the list update throws.
        SetControlStateToNotExtracting();
      }
    }
    #endregion

    #region "player"
    void player_PlayerStatusChanged(object sender, EventArgs e)
    {
      // Player events may come from another thread, so the title update is marshalled.
      if (InvokeRequired)
        Invoke((Action)UpdateText);
      else
        UpdateText();
    }

    void player_PlayDone(object sender, EventArgs e)
    {
      // When a track ends, playback continues with the next checked track; nothing follows after
      // the last one.
      if (InvokeRequired)
        Invoke((Action<bool, bool>)PlayNextTrack, true, true);
      else
        PlayNextTrack(true, true);
    }

    void PlayNextTrack(bool playOnSetTrack, bool forward)
    {
      // Reversing the list makes the same search find the previous track.
      var items = forward ? trackListView.TrackItems : trackListView.TrackItems.Reverse();

      // Skips up to the current track, steps past it, then takes the first checked one. Example:
      // A, B(unchecked), C, current A, forward gives C; backward from A gives none. If the player
      // has no track, or one not in the list, every item is skipped and nothing changes.
      var item = items.SkipWhile((t) => t.Track != player.Track).Skip(1).Where((t) => t.Track.Checked).FirstOrDefault();

      if (item == null)
        return;

      player.Track = item.Track;

      if (playOnSetTrack)
        player.Play();
    }

    void player_PrevButtonClick(object sender, EventArgs e)
    {
      // Example: 5 s into a playing track restarts it; at 2 s or while stopped it cues the
      // previous checked track.
      if (player.IsPlaying && player.Position > playerCueingThreshold) { // if playing and playback time has past the cueing threshold, then restart track
        player.Stop();
        player.Play();
      }
      else { // cue to prev track
        // Keeps playing only if it was playing.
        PlayNextTrack(player.IsPlaying, false);
      }
    }

    void player_NextButtonClick(object sender, EventArgs e)
    {
      PlayNextTrack(player.IsPlaying, true);
    }
    #endregion

    void timerLog_Tick(object sender, EventArgs e)
    {
      // The shared log is locked while its length is read and it is copied.
      lock (ThbgmExtractor.LogLockObject) {
        // Equal lengths are taken as no new output, so the copy is skipped.
        if (textBoxLog.TextLength == ThbgmExtractor.Log.Length)
          return;
        textBoxLog.Text = ThbgmExtractor.Log.ToString();
      }

      // Puts the caret at the end and scrolls so the newest lines are visible; the early return
      // above means the log is not empty here.
      textBoxLog.Select(textBoxLog.TextLength - 1, 0);
      textBoxLog.ScrollToCaret();
    }
  }
}
