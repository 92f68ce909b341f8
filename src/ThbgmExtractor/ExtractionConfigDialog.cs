/*
 * A modal settings dialog that edits a private clone of an ExtractionConfig and writes the user's
 * choices back into it only when the dialog closes with OK. ConfigureExtraction loads the clone
 * into the controls, then branches to a single-track flow or a multiple-track flow. The
 * single-track flow edits a full output file path and turns off the playlist group. The
 * multiple-track flow edits an output directory and an optional playlist. Each flow attaches its
 * own change handlers, so the encoder, tag and playlist controls stay in step, and on OK it
 * rebuilds the config's track-to-tag map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;

using Selraren.Windows.Forms;
using Selraren.Windows.Forms.ThbgmPlayer;
using Selraren.IO;
using Selraren.Formats.Playlists;

namespace Selraren.Applications.ThbgmExtractor {
  public class ExtractionConfigDialog : Form {
    /// <summary>
    /// Only formats with a non-null Format formatter are kept, so these are the formats that can
    /// write a playlist. Both the drop-down (after the sentinel) and the playlist save dialog's
    /// filters follow this array's order.
    /// </summary>
    private readonly PlaylistFormat[] availablePlaylistFormats;
    /// <summary>
    /// Assigned only by the overload that takes a base config. The parameterless constructor leaves
    /// it null, and ConfigureExtraction reads it.
    /// </summary>
    private readonly ExtractionConfig config;
    public ExtractionConfig Config {
      get { return config;}
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the controls and lists are built before the
    /// clone is taken. Edits therefore never touch the caller's instance until the caller reads
    /// Config.
    /// </summary>
    public ExtractionConfigDialog(ExtractionConfig baseConfig)
      : this()
    {
      if(baseConfig == null)
        throw new ArgumentNullException("baseConfig");

      this.config = baseConfig.Clone();
    }

    public ExtractionConfigDialog()
    {
      InitializeComponent();

      availablePlaylistFormats = (from f in PlaylistFormat.Formats
                                  where f.Format != null
                                  select f).ToArray();

      dropDownListEncoderConfig.StringFormatter +=
        delegate(EncoderConfig e) {
          return e.Name;
        };

      dropDownListPlaylistFormat.StringFormatter +=
        delegate(PlaylistFormat f) {
          // Real formats show as name plus extension, for example "M3U (.m3u)". The sentinel shows
          // a localized label instead.
          return f != NullPlaylistFormat.Instance ? string.Format("{0} ({1})", f.Name, f.DefaultExtension) :
                                                    ThbgmExtractor.GetText("PlaylistFormat_Null_Name");
        };

      foreach(var c in ThbgmExtractor.EncoderConfigs)
        dropDownListEncoderConfig.Items.Add(c);

      // The sentinel is added first, so index 0 of the playlist list means "no playlist".
      // ConfigureExtraction falls back to that index.
      dropDownListPlaylistFormat.Items.Add(NullPlaylistFormat.Instance);
      foreach(var p in availablePlaylistFormats) {
        dropDownListPlaylistFormat.Items.Add(p);
      }
    }

    private class NullPlaylistFormat : PlaylistFormat {
      public static readonly NullPlaylistFormat Instance = new NullPlaylistFormat();

      public override string Name {
        get { return "null"; }
      }

      public override string DefaultExtension {
        get { return string.Empty; }
      }

      public override Encoding DefaultEncoding {
        get { return Encoding.Default; }
      }

      public override Selraren.MimeType MimeType {
        get { return Selraren.MimeType.TextPlain; }
      }

      public override Formatter Format {
        get { return FormatImpl; }
      }

      public override Parser Parse {
        get { return null; }
      }

      internal NullPlaylistFormat()
      {
      }

      private static void FormatImpl(Playlist playlist, Stream stream, Uri baseUri, Encoding encoding)
      {
      }
    }

    private class PlaylistFormatDropDownList : FormattingDropDownList<PlaylistFormat> {
    }

    private class EncoderConfigDropDownList : FormattingDropDownList<EncoderConfig> {
    }

    /// <summary>
    /// The items are added in a fixed order, so index 0, which the constructor selects, is
    /// WavRiffInfoOnly. Any other TagFormat value shows its enum name through the default branch.
    /// </summary>
    private class TagFormatDropDownList : FormattingDropDownList<TagFormat> {
      public TagFormatDropDownList()
      {
        this.Items.Add(TagFormat.WavRiffInfoOnly);
        this.Items.Add(TagFormat.WavRiffInfoWithID3);

        this.StringFormatter = delegate(TagFormat format) {
          switch(format) {
            case TagFormat.WavRiffInfoOnly:
              return ThbgmExtractor.GetText("TagFormat_WavRiffInfoOnly");
            case TagFormat.WavRiffInfoWithID3:
              return ThbgmExtractor.GetText("TagFormat_WavRiffInfoWithID3");

            default:
              return format.ToString();
          }
        };

        this.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// A null playlist format is shown as the sentinel, and a null encoder config is shown as
    /// EncoderConfig.Empty. If a stored value is not one of the list items, the index stays at -1
    /// and the checks below pick the first item. That is "no playlist", the first entry of
    /// EncoderConfigs, or WavRiffInfoOnly. Returns false when the dialog is cancelled.
    /// </summary>
    public bool ConfigureExtraction(IWin32Window owner, bool extractSingleTrack)
    {
      checkBoxEnableTagging.Checked    = config.EnableTagging;
      dropDownListTagFormat.SelectedItem = config.TagFormat;
      checkBoxSaveSourceAfterEncode.Checked = config.SaveSourceAfterEncode;
      dropDownListPlaylistFormat.SelectedItem = (config.PlaylistFormat ?? NullPlaylistFormat.Instance);
      dropDownListEncoderConfig.SelectedItem  = (config.EncoderConfig ?? EncoderConfig.Empty);

      if(dropDownListPlaylistFormat.SelectedIndex == -1)
        dropDownListPlaylistFormat.SelectedIndex = 0;
      if(dropDownListEncoderConfig.SelectedIndex == -1)
        dropDownListEncoderConfig.SelectedIndex = 0;
      if(dropDownListTagFormat.SelectedIndex == -1)
        dropDownListTagFormat.SelectedIndex = 0;

      if(extractSingleTrack)
        return ConfigureExtractSingleTrack(owner);
      else
        return ConfigureExtractMultipleTracks(owner);
    }

    #region "single-track" config
    private bool ConfigureExtractSingleTrack(IWin32Window owner)
    {
      // Uses First, so Tracks must hold at least one track, or this throws.
      var track = config.Tracks.First();

      groupBoxEncoder.Enabled   = true;
      groupBoxPlaylist.Enabled  = false;

      textBoxPlaylistPath.Text = string.Empty;

      buttonChangeOutputPath.Click += delegate {
        SelectOutputFile(track);
      };

      // A new encoder swaps the path's extension and refreshes the save-source checkbox. This flow
      // does not wire the tag-format state.
      dropDownListEncoderConfig.SelectedIndexChanged += delegate {
        ChangeOutputFileExtension();
        UpdateEncoderConfigControlState();
      };

      UpdateEncoderConfigControlState();

      this.Text = ThbgmExtractor.GetText("ExtractionConfigDialog_ConfigureSingleTrack_Text",
                                         track.TrackInfo.Title);

      var currentEncoder = (config.EncoderConfig ?? EncoderConfig.Empty);
      var outputDirectory = config.OutputDirectory;

      if(string.IsNullOrEmpty(outputDirectory))
        outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

      // The extension is appended rather than swapped in, so dots in the title survive. For
      // example, directory "C:\Out", name "01 A.B" and ".mp3" give "C:\Out\01 A.B.mp3".
      var outputFileName = PathUtils.ReplaceInvalidFileNameCharsWithBlanks(
                             track.TrackInfo.ToString(config.DefaultOutputFileName,
                                                      config.TrackFormatInfo));

      textBoxOutputPath.Text = Path.Combine(outputDirectory, outputFileName) + currentEncoder.OutputExtension;

      if(this.ShowDialog(owner) != DialogResult.OK)
        return false;

      // A single extraction never writes a playlist, whatever the stored setting was.
      config.PlaylistFormat = null;

      config.OutputDirectory          = Path.GetDirectoryName(textBoxOutputPath.Text);
      config.EncoderConfig            = dropDownListEncoderConfig.SelectedItem;
      config.SaveSourceAfterEncode    = checkBoxSaveSourceAfterEncode.Checked;
      config.EnableTagging            = checkBoxEnableTagging.Checked;
      config.TagFormat                = dropDownListTagFormat.SelectedItem;

      var tag = new TrackTag(track.TrackInfo, config);
      // Only the bare name is kept in the tag. The directory has already gone to OutputDirectory,
      // and the extension is dropped.
      tag.OutputFileName = Path.GetFileNameWithoutExtension(textBoxOutputPath.Text);

      var trackAndTag = new Dictionary<Track, TrackTag>(1) { {track, tag} };

      // The map holds just this one track, so it replaces whatever track set the config held
      // before.
      config.SetTracksAndTags(trackAndTag,
                              clone:true);

      return true; // success
    }

    private void SelectOutputFile(Track track)
    {
      using(var saveFileDialog = new SaveFileDialog()) {
        // One filter per encoder config, in EncoderConfigs order. The empty or null config gets a
        // "non-encoded" label. That shared order is what lets FilterIndex, which is 1-based, map
        // straight back to an encoder with -1.
        saveFileDialog.Filter = FileDialogFilter.CreateFilterString(
                                  from e in ThbgmExtractor.EncoderConfigs
                                  select new FileDialogFilter.Filter(
                                               EncoderConfig.IsNullOrEmpty(e) ? ThbgmExtractor.GetText("EncoderConfig_NonEncoded") : e.Name,
                                               "*" + e.OutputExtension));

        var currentEncoder = dropDownListEncoderConfig.SelectedItem;

        saveFileDialog.Title = ThbgmExtractor.GetText("ExtractionConfigDialog_SelectOutputFile_DialogTitle",
                                                      track.TrackInfo.Title);
        saveFileDialog.FilterIndex = ThbgmExtractor.EncoderConfigs.IndexOf(currentEncoder) + 1;
        saveFileDialog.FileName = textBoxOutputPath.Text;
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(textBoxOutputPath.Text);
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.AddExtension = true;

        if(saveFileDialog.ShowDialog(this) == DialogResult.OK) {
          currentEncoder = ThbgmExtractor.EncoderConfigs[saveFileDialog.FilterIndex - 1];

          // Changing the selection can run the extension-swap handler on the old path. The next
          // line then overwrites the text with the file the user chose, so the user's name wins.
          dropDownListEncoderConfig.SelectedItem = currentEncoder;
          textBoxOutputPath.Text = saveFileDialog.FileName;
        }
      }
    }

    private void ChangeOutputFileExtension()
    {
      var currentEncoder = dropDownListEncoderConfig.SelectedItem;

      // Path.ChangeExtension replaces only the last extension. For example, "C:\Out\01 A.wav" with
      // ".mp3" becomes "C:\Out\01 A.mp3".
      textBoxOutputPath.Text = Path.ChangeExtension(textBoxOutputPath.Text,
                                                    currentEncoder.OutputExtension);
    }
    #endregion

    #region "multiple-track" config
    private bool ConfigureExtractMultipleTracks(IWin32Window owner)
    {
      groupBoxEncoder.Enabled   = true;
      groupBoxPlaylist.Enabled  = true;

      buttonChangeOutputPath.Click += delegate {
        SelectOutputDirectory();
      };
      buttonChangePlaylistPath.Click += delegate {
        SelectPlaylistPath();
      };
      // In this flow the encoder choice also decides whether the tag-format list is usable.
      dropDownListEncoderConfig.SelectedIndexChanged += delegate {
        UpdateEncoderConfigControlState();
        UpdateTagFormatControlState();
      };
      checkBoxEnableTagging.CheckedChanged += delegate {
        UpdateTagFormatControlState();
      };
      dropDownListPlaylistFormat.SelectedIndexChanged += delegate {
        ChangePlaylistPathExtension();
        UpdatePlaylistFormatControlState();
      };

      UpdateEncoderConfigControlState();
      UpdatePlaylistFormatControlState();
      UpdateTagFormatControlState();

      this.Text = ThbgmExtractor.GetText("ExtractionConfigDialog_ConfigureSingleTrack_Text",
                                         config.Product.Title);

      var outputDirectory = config.OutputDirectory;

      // The default is a folder on the desktop named after the product's unified title, with
      // characters that are invalid in a path blanked.
      if(string.IsNullOrEmpty(outputDirectory)) {
        var title = config.Product.GetUnifiedTitle(config.TrackFormatInfo.TitleUnificationOptions);
        outputDirectory = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                            PathUtils.ReplaceInvalidPathCharsWithBlanks(title));
      }
      // This must be set before the playlist selection below. If that selection changes, the
      // attached handler can call GetDefaultPlaylistPath, which reads this text box.
      textBoxOutputPath.Text = outputDirectory;

      if(config.PlaylistFormat == null) {
        dropDownListPlaylistFormat.SelectedItem = NullPlaylistFormat.Instance;
        textBoxPlaylistPath.Text = string.Empty;
      }
      else {
        dropDownListPlaylistFormat.SelectedItem = config.PlaylistFormat;

        var playlistPath = config.PlaylistPath;

        // If no path is stored, the default is built under the output directory that was just
        // chosen.
        if(string.IsNullOrEmpty(playlistPath))
          playlistPath = GetDefaultPlaylistPath(config.PlaylistFormat);

        textBoxPlaylistPath.Text = playlistPath;
      }

      if(this.ShowDialog(owner) != DialogResult.OK)
        return false;

      config.OutputDirectory          = textBoxOutputPath.Text;
      config.EncoderConfig            = dropDownListEncoderConfig.SelectedItem;
      config.SaveSourceAfterEncode    = checkBoxSaveSourceAfterEncode.Checked;
      config.EnableTagging            = checkBoxEnableTagging.Checked;
      config.TagFormat                = dropDownListTagFormat.SelectedItem;

      // Maps the sentinel back to null, so no playlist is recorded.
      if(NullPlaylistFormat.Instance == dropDownListPlaylistFormat.SelectedItem)
        config.PlaylistFormat = null;
      else
        config.PlaylistFormat = dropDownListPlaylistFormat.SelectedItem;

      config.PlaylistPath             = textBoxPlaylistPath.Text;

      var tracksAndTags = new Dictionary<Track, TrackTag>();

      // Only checked tracks are kept, each with the tag stored under its TrackInfo. A checked
      // track whose TrackInfo has no entry in TrackTags makes the indexer throw.
      foreach(Track track in config.Tracks) {
        if(track.Checked) {
          tracksAndTags.Add(track, config.TrackTags[track.TrackInfo]);
        }
      }

      config.SetTracksAndTags(tracksAndTags,
                              clone:true);

      return true;
    }

    private void SelectOutputDirectory()
    {
      using(var folderBrowserDialog = new FolderBrowserDialog()) {
        folderBrowserDialog.Description = ThbgmExtractor.GetText("FolderBrowserDialog_SelectOutputDirectory_Description");
        folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
        folderBrowserDialog.SelectedPath = textBoxOutputPath.Text;
        folderBrowserDialog.ShowNewFolderButton = true;

        if(folderBrowserDialog.ShowDialog(this) == DialogResult.OK) {
          textBoxOutputPath.Text = folderBrowserDialog.SelectedPath;
        }
      }
    }

    private string GetDefaultPlaylistPath(PlaylistFormat playlistFormat)
    {
      // Joins the output directory with the product's unified title, blanking invalid file-name
      // characters, and adds the format's extension. For example, "C:\Desktop\Album", "Album" and
      // ".m3u" give "C:\Desktop\Album\Album.m3u".
      return Path.Combine(textBoxOutputPath.Text,
                          PathUtils.ReplaceInvalidFileNameCharsWithBlanks(config.Product.GetUnifiedTitle(config.TrackFormatInfo.TitleUnificationOptions)) + playlistFormat.DefaultExtension);
    }

    private void SelectPlaylistPath()
    {
      using(var saveFileDialog = new SaveFileDialog()) {
        // Filters come from availablePlaylistFormats only, so the sentinel is never offered. The
        // path button is disabled while the sentinel is selected, so the current format is
        // normally found, and FilterIndex is IndexOf plus 1.
        saveFileDialog.Filter = FileDialogFilter.CreateFilterString(
                                  from f in availablePlaylistFormats
                                  select new FileDialogFilter.Filter(
                                          f.Name,
                                          "*" + f.DefaultExtension));

        var currentFormat = dropDownListPlaylistFormat.SelectedItem;

        saveFileDialog.Title = ThbgmExtractor.GetText("ExtractionConfigDialog_SelectPlaylistPath_DialogTitle");
        saveFileDialog.FilterIndex = Array.IndexOf(availablePlaylistFormats, currentFormat) + 1;
        // The extension is stripped here. AddExtension then appends the chosen filter's extension
        // when the user does not type one.
        saveFileDialog.FileName = Path.GetFileNameWithoutExtension(textBoxPlaylistPath.Text);
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(textBoxPlaylistPath.Text);
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.AddExtension = true;

        if(saveFileDialog.ShowDialog(this) == DialogResult.OK) {
          currentFormat = availablePlaylistFormats[saveFileDialog.FilterIndex - 1];

          // As in SelectOutputFile, the selection can trigger the extension swap, and the next
          // line replaces the path with the user's choice.
          dropDownListPlaylistFormat.SelectedItem = currentFormat;
          textBoxPlaylistPath.Text = saveFileDialog.FileName;
        }
      }
    }

    private void ChangePlaylistPathExtension()
    {
      var selectedFormat = dropDownListPlaylistFormat.SelectedItem;

      // With the sentinel selected, the last real path is left as it is, so choosing a format
      // again restores it with a new extension.
      if(selectedFormat == NullPlaylistFormat.Instance)
        return;

      // An empty path has no extension to swap, so a full default path is built instead.
      if(string.IsNullOrEmpty(textBoxPlaylistPath.Text)) {
        textBoxPlaylistPath.Text = GetDefaultPlaylistPath(selectedFormat);
        return;
      }

      textBoxPlaylistPath.Text = Path.ChangeExtension(textBoxPlaylistPath.Text,
                                                      selectedFormat.DefaultExtension);
    }

    private void UpdatePlaylistFormatControlState()
    {
      // The playlist path box and button work only for a real format.
      bool controlsEnabled = !(dropDownListPlaylistFormat.SelectedItem == NullPlaylistFormat.Instance);

      buttonChangePlaylistPath.Enabled = controlsEnabled;
      textBoxPlaylistPath.Enabled      = controlsEnabled;
    }
    #endregion

    private void UpdateEncoderConfigControlState()
    {
      // The save-source checkbox is enabled only for a non-empty encoder config whose
      // UseStandardInputAsOutput is false.
      checkBoxSaveSourceAfterEncode.Enabled =
        (dropDownListEncoderConfig.SelectedItem != EncoderConfig.Empty) &&
        (!dropDownListEncoderConfig.SelectedItem.UseStandardInputAsOutput);
    }

    private void UpdateTagFormatControlState()
    {
      // The tag-format list is usable only when no encoder is chosen (Empty) and tagging is
      // checked. Both the encoder and the tagging handlers in the multiple-track flow call this.
      dropDownListTagFormat.Enabled =
        (dropDownListEncoderConfig.SelectedItem == EncoderConfig.Empty) &&
        checkBoxEnableTagging.Checked;
    }

    #region "Windows Form Designer generated code"

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
    protected override void Dispose(bool disposing)
    {
      // Disposes the designer's component container when one was created. The controls are
      // disposed through the base Form.
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox textBoxOutputPath;
    private System.Windows.Forms.Button buttonChangeOutputPath;
    private ExtractionConfigDialog.EncoderConfigDropDownList dropDownListEncoderConfig;
    private System.Windows.Forms.CheckBox checkBoxSaveSourceAfterEncode;
    private ExtractionConfigDialog.PlaylistFormatDropDownList dropDownListPlaylistFormat;
    private CheckBox checkBoxEnableTagging;
    private GroupBox groupBoxPlaylist;
    private GroupBox groupBoxEncoder;
    private TextBox textBoxPlaylistPath;
    private Label label2;
    private Button buttonChangePlaylistPath;
    private ExtractionConfigDialog.TagFormatDropDownList dropDownListTagFormat;
    private Label label3;

    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Selraren.Applications.ThbgmExtractor.ExtractionConfigDialog));
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.textBoxOutputPath = new System.Windows.Forms.TextBox();
      this.buttonChangeOutputPath = new System.Windows.Forms.Button();
      this.dropDownListEncoderConfig = new Selraren.Applications.ThbgmExtractor.ExtractionConfigDialog.EncoderConfigDropDownList();
      this.checkBoxSaveSourceAfterEncode = new System.Windows.Forms.CheckBox();
      this.dropDownListPlaylistFormat = new Selraren.Applications.ThbgmExtractor.ExtractionConfigDialog.PlaylistFormatDropDownList();
      this.checkBoxEnableTagging = new System.Windows.Forms.CheckBox();
      this.groupBoxPlaylist = new System.Windows.Forms.GroupBox();
      this.buttonChangePlaylistPath = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.textBoxPlaylistPath = new System.Windows.Forms.TextBox();
      this.groupBoxEncoder = new System.Windows.Forms.GroupBox();
      this.label3 = new System.Windows.Forms.Label();
      this.dropDownListTagFormat = new Selraren.Applications.ThbgmExtractor.ExtractionConfigDialog.TagFormatDropDownList();
      this.groupBoxPlaylist.SuspendLayout();
      this.groupBoxEncoder.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonCancel
      // 
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // buttonOK
      // 
      resources.ApplyResources(this.buttonOK, "buttonOK");
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // textBoxOutputPath
      // 
      resources.ApplyResources(this.textBoxOutputPath, "textBoxOutputPath");
      this.textBoxOutputPath.Name = "textBoxOutputPath";
      this.textBoxOutputPath.ReadOnly = true;
      // 
      // buttonChangeOutputPath
      // 
      resources.ApplyResources(this.buttonChangeOutputPath, "buttonChangeOutputPath");
      this.buttonChangeOutputPath.Name = "buttonChangeOutputPath";
      this.buttonChangeOutputPath.UseVisualStyleBackColor = true;
      // 
      // dropDownListEncoderConfig
      // 
      resources.ApplyResources(this.dropDownListEncoderConfig, "dropDownListEncoderConfig");
      this.dropDownListEncoderConfig.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.dropDownListEncoderConfig.FormattingEnabled = true;
      this.dropDownListEncoderConfig.Name = "dropDownListEncoderConfig";
      this.dropDownListEncoderConfig.SelectedItem = null;
      // 
      // checkBoxSaveSourceAfterEncode
      // 
      resources.ApplyResources(this.checkBoxSaveSourceAfterEncode, "checkBoxSaveSourceAfterEncode");
      this.checkBoxSaveSourceAfterEncode.Name = "checkBoxSaveSourceAfterEncode";
      this.checkBoxSaveSourceAfterEncode.UseVisualStyleBackColor = true;
      // 
      // dropDownListPlaylistFormat
      // 
      resources.ApplyResources(this.dropDownListPlaylistFormat, "dropDownListPlaylistFormat");
      this.dropDownListPlaylistFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.dropDownListPlaylistFormat.FormattingEnabled = true;
      this.dropDownListPlaylistFormat.Name = "dropDownListPlaylistFormat";
      this.dropDownListPlaylistFormat.SelectedItem = null;
      // 
      // checkBoxEnableTagging
      // 
      resources.ApplyResources(this.checkBoxEnableTagging, "checkBoxEnableTagging");
      this.checkBoxEnableTagging.Name = "checkBoxEnableTagging";
      this.checkBoxEnableTagging.UseVisualStyleBackColor = true;
      // 
      // groupBoxPlaylist
      // 
      resources.ApplyResources(this.groupBoxPlaylist, "groupBoxPlaylist");
      this.groupBoxPlaylist.Controls.Add(this.buttonChangePlaylistPath);
      this.groupBoxPlaylist.Controls.Add(this.label2);
      this.groupBoxPlaylist.Controls.Add(this.textBoxPlaylistPath);
      this.groupBoxPlaylist.Controls.Add(this.dropDownListPlaylistFormat);
      this.groupBoxPlaylist.Name = "groupBoxPlaylist";
      this.groupBoxPlaylist.TabStop = false;
      // 
      // buttonChangePlaylistPath
      // 
      resources.ApplyResources(this.buttonChangePlaylistPath, "buttonChangePlaylistPath");
      this.buttonChangePlaylistPath.Name = "buttonChangePlaylistPath";
      this.buttonChangePlaylistPath.UseVisualStyleBackColor = true;
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // textBoxPlaylistPath
      // 
      resources.ApplyResources(this.textBoxPlaylistPath, "textBoxPlaylistPath");
      this.textBoxPlaylistPath.Name = "textBoxPlaylistPath";
      this.textBoxPlaylistPath.ReadOnly = true;
      // 
      // groupBoxEncoder
      // 
      resources.ApplyResources(this.groupBoxEncoder, "groupBoxEncoder");
      this.groupBoxEncoder.Controls.Add(this.dropDownListTagFormat);
      this.groupBoxEncoder.Controls.Add(this.label3);
      this.groupBoxEncoder.Controls.Add(this.checkBoxEnableTagging);
      this.groupBoxEncoder.Controls.Add(this.dropDownListEncoderConfig);
      this.groupBoxEncoder.Controls.Add(this.checkBoxSaveSourceAfterEncode);
      this.groupBoxEncoder.Name = "groupBoxEncoder";
      this.groupBoxEncoder.TabStop = false;
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // dropDownListTagFormat
      // 
      this.dropDownListTagFormat.FormattingEnabled = true;
      resources.ApplyResources(this.dropDownListTagFormat, "dropDownListTagFormat");
      this.dropDownListTagFormat.Name = "dropDownListTagFormat";
      // 
      // ExtractionConfigDialog
      // 
      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ControlBox = false;
      this.Controls.Add(this.groupBoxEncoder);
      this.Controls.Add(this.groupBoxPlaylist);
      this.Controls.Add(this.buttonChangeOutputPath);
      this.Controls.Add(this.textBoxOutputPath);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.buttonCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ExtractionConfigDialog";
      this.ShowInTaskbar = false;
      this.groupBoxPlaylist.ResumeLayout(false);
      this.groupBoxPlaylist.PerformLayout();
      this.groupBoxEncoder.ResumeLayout(false);
      this.groupBoxEncoder.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
