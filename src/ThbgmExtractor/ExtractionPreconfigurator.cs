/*
 * Walks the user through the choices made before extraction, writing them into a working copy of a
 * base extraction config and returning false at any step the user cancels or declines. Configure
 * first requires the BGM source file to exist. It then takes one of two paths: the single-track
 * path asks for one output file and encoder, while the multi-track path asks for an output
 * directory (offering to create it) and, when a playlist format is set, a playlist path. Both
 * paths narrow the config to the chosen tracks with SetTracksAndTags, then ask before overwriting
 * existing output. Config exposes the copy, which may already be partly changed when Configure
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Selraren.IO;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  internal class ExtractionPreconfigurator {
    private MainDialog mainDialog;
    /// <summary>
    /// Working copy taken from baseConfig.Clone(); every step below writes into it rather than into
    /// the caller's config.
    /// </summary>
    private ExtractionConfig config;
    public ExtractionConfig Config {
      get { return config; }
    }

    /// <summary>
    /// The owner is kept as the parent window for every dialog and message box shown here.
    /// </summary>
    public ExtractionPreconfigurator(MainDialog owner, ExtractionConfig baseConfig)
    {
      if (owner == null)
        throw new ArgumentNullException("owner");

      mainDialog = owner;
      config = baseConfig.Clone();
    }

    /// <summary>
    /// Returns true only when the file exists. Otherwise the message tells an unset path apart from
    /// a missing file, and focus moves to the source path field so the user can correct it.
    /// </summary>
    private bool CheckAndAlertBgmSourceExistence(string bgmSourcePath)
    {
      if (File.Exists(bgmSourcePath))
        return true;
      string message = string.IsNullOrEmpty(bgmSourcePath) ?
        ThbgmExtractor.GetText("MessageBox_CheckAndAlertBmgSourceExistence_BgmSourceNotSet") :
        ThbgmExtractor.GetText("MessageBox_CheckAndAlertBmgSourceExistence_BgmSourceNotFound", bgmSourcePath);
      MessageBox.Show(
        mainDialog,
        message,
        Application.ProductName,
        MessageBoxButtons.OK,
        MessageBoxIcon.Exclamation
      );
      mainDialog.FocusBgmSourcePath();
      return false;
    }

    /// <summary>
    /// Builds one filter per entry of ThbgmExtractor.EncoderConfigs, in list order, so the dialog's
    /// filter index maps straight back to an encoder config.
    /// </summary>
    private string SelectOutputFile(string initialOutputFile, ref EncoderConfig encoderConfig)
    {
      var configs = new List<EncoderConfig>(ThbgmExtractor.EncoderConfigs);
      using (var saveFileDialog = new SaveFileDialog()) {
        saveFileDialog.Filter = FileDialogFilter.CreateFilterString(configs.ConvertAll(delegate(EncoderConfig config) {
          return new FileDialogFilter.Filter(EncoderConfig.IsNullOrEmpty(config) ? ThbgmExtractor.GetText("EncoderConfig_NonEncoded") : config.Name, new string[] {"*" + config.OutputExtension});
        }));
        // FilterIndex is 1-based, hence the +1 on the list index.
        saveFileDialog.FilterIndex = configs.IndexOf(encoderConfig) + 1;
        // The file name is prefilled without its extension, and AddExtension is off, so the dialog
        // never appends one itself.
        saveFileDialog.FileName = Path.GetFileNameWithoutExtension(initialOutputFile);
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(initialOutputFile);
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.AddExtension = false;
        saveFileDialog.OverwritePrompt = false; // 拡張子を付けた名前で ConfigureSingleTrack が確かめる

        if (saveFileDialog.ShowDialog(mainDialog) == DialogResult.OK) {
          // The encoder is taken from the filter the user ended on, not from the typed extension.
          encoderConfig = configs[saveFileDialog.FilterIndex - 1];
          // Strips the encoder's extension case-insensitively, so the returned path never carries
          // it; with ".ogg", "C:\Music\Track01.OGG" becomes "C:\Music\Track01".
          if (saveFileDialog.FileName.EndsWith(encoderConfig.OutputExtension, StringComparison.InvariantCultureIgnoreCase))
            return saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.Length - encoderConfig.OutputExtension.Length);
          else
            return saveFileDialog.FileName;
        }
        else {
          // On cancel the ref encoder is reset to Empty and null signals the abort.
          encoderConfig = EncoderConfig.Empty;
          return null;
        }
      }
    }

    /// <summary>
    /// Returns the chosen folder, or null if the user cancels.
    /// </summary>
    private string SelectOutputDirectory(string initialOutputDirectory)
    {
      using (var folderBrowserDialog = new FolderBrowserDialog()) {
        folderBrowserDialog.Description = ThbgmExtractor.GetText("FolderBrowserDialog_SelectOutputDirectory_Description");
        folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
        folderBrowserDialog.SelectedPath = initialOutputDirectory;
        folderBrowserDialog.ShowNewFolderButton = true;

        if (folderBrowserDialog.ShowDialog(mainDialog) == DialogResult.OK) {
          return folderBrowserDialog.SelectedPath;
        }
        else {
          return null;
        }
      }
    }

    /// <summary>
    /// An existing directory passes without a prompt; otherwise Yes (the default button) creates it
    /// along with any missing parent folders.
    /// </summary>
    private bool CheckAndConfirmCreateDirectory(string directory)
    {
      if (Directory.Exists(directory))
        return true;

      var dialogResult = MessageBox.Show(
        mainDialog,
        ThbgmExtractor.GetText("MessageBox_CheckAndConfirmCreateDirectory", directory),
        Application.ProductName,
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question,
        MessageBoxDefaultButton.Button1
      );

      if (dialogResult != DialogResult.Yes)
        return false;

      Directory.CreateDirectory(directory);
      return true;
    }

    /// <summary>
    /// Offers the playlist format's own extension plus an all-files filter; returns null on cancel.
    /// </summary>
    private string SelectPlaylistPath(string initialOutputFilePath, Selraren.Formats.Playlists.PlaylistFormat format)
    {
      using (var saveFileDialog = new SaveFileDialog()) {
        saveFileDialog.Filter = FileDialogFilter.CreateFilterString(new string[][] {
          new string[] {format.Name, "*" + format.DefaultExtension},
          new string[] {Texts.GetText("AllFiles"), "*.*"},
        });
        saveFileDialog.FilterIndex = 0;
        saveFileDialog.FileName = initialOutputFilePath;
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(initialOutputFilePath);
        saveFileDialog.RestoreDirectory = true;

        if (saveFileDialog.ShowDialog(mainDialog) == DialogResult.OK) {
          return saveFileDialog.FileName;
        }
        else {
          return null;
        }
      }
    }

    /// <summary>
    /// Stops at the first existing file and asks one shared question for all of them, with No as
    /// the default button. An empty sequence returns true.
    /// </summary>
    private bool CheckAndConfirmOverwriteFiles(IEnumerable<string> files)
    {
      bool hasOverwriting = false;
      foreach (var file in files) {
        if (File.Exists(file)) {
          hasOverwriting = true;
          break;
        }
      }

      if (!hasOverwriting)
        return true;

      var dialogResult = MessageBox.Show(
        mainDialog,
        ThbgmExtractor.GetText("MessageBox_CheckAndConfirmOverwriteFiles"),
        Application.ProductName,
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question,
        MessageBoxDefaultButton.Button2
      );

      if (dialogResult == DialogResult.Yes)
        return true;

      return false;
    }

    public bool Configure(bool singleTrack)
    {
      if (!CheckAndAlertBgmSourceExistence(config.BgmSourcePath))
        return false;
      if (singleTrack)
        return ConfigureSingleTrack();
      else
        return Configure();
    }

    /// <summary>
    /// Requires at least one track in config.Tracks, since First throws on an empty sequence.
    /// </summary>
    private bool ConfigureSingleTrack()
    {
      var track = config.Tracks.First();

      config.PlaylistFormat = null;

      // A null encoder is replaced by Empty so that OutputExtension can be read below.
      EncoderConfig encoderConfig = config.EncoderConfig ?? EncoderConfig.Empty;
      string outputDirectory = config.OutputDirectory;

      if (string.IsNullOrEmpty(outputDirectory)) {
        outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      }

      // The default is Desktop (or the stored directory) plus the track formatted by
      // DefaultOutputFileName, with invalid file-name characters blanked, plus the encoder
      // extension.
      string prospectiveOutputFilePath = Path.Combine(
        outputDirectory,
        Selraren.IO.PathUtils.ReplaceInvalidFileNameCharsWithBlanks(track.TrackInfo.ToString(config.DefaultOutputFileName, config.TrackFormatInfo))
      );
      prospectiveOutputFilePath += encoderConfig.OutputExtension;

      prospectiveOutputFilePath = SelectOutputFile(prospectiveOutputFilePath, ref encoderConfig);

      if (prospectiveOutputFilePath == null)
        return false;

      // Directory and encoder are written back only after the dialog returns OK.
      config.OutputDirectory = Path.GetDirectoryName(prospectiveOutputFilePath);
      config.EncoderConfig = encoderConfig;

      var tags = new TrackTag(track.TrackInfo, config);
      // The stored name has no extension, because SelectOutputFile has already stripped it.
      tags.OutputFileName = Path.GetFileName(prospectiveOutputFilePath);

      var tracksAndTags = new Dictionary<Track, TrackTag>() { {track, tags} };

      // The config is narrowed to this single track and its fresh tag.
      config.SetTracksAndTags(tracksAndTags, true);

      if (!CheckAndConfirmOverwriteFiles(ExtractBackgroundWorker.GetOutputFilePaths(config)))
        return false;

      return true;
    }

    /// <summary>
    /// The multi-track path.
    /// </summary>
    private bool Configure()
    {
      // output path
      string outputDirectory = config.OutputDirectory;

      if (string.IsNullOrEmpty(outputDirectory)) {
        // With no stored directory, the default is a Desktop folder named after the product's
        // unified title, with invalid path characters blanked.
        string outputDirectoryName = config.Product.GetUnifiedTitle(config.TrackFormatInfo.TitleUnificationOptions);
        outputDirectory = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
          Selraren.IO.PathUtils.ReplaceInvalidPathCharsWithBlanks(outputDirectoryName)
        );
      }

      outputDirectory = SelectOutputDirectory(outputDirectory);

      if (outputDirectory == null)
        return false;

      // This is stored before the creation prompt, so answering No still leaves it set in config.
      config.OutputDirectory = outputDirectory;

      if (!CheckAndConfirmCreateDirectory(config.OutputDirectory))
        return false;

      if (config.PlaylistFormat != null) {
        // playlist file path
        string playlistPath = config.PlaylistPath;
        if (string.IsNullOrEmpty(playlistPath)) {
          playlistPath = Path.Combine(
            config.OutputDirectory,
            Selraren.IO.PathUtils.ReplaceInvalidFileNameCharsWithBlanks(config.Product.GetUnifiedTitle(config.TrackFormatInfo.TitleUnificationOptions)) + config.PlaylistFormat.DefaultExtension
          );
        }
        // Forces the format's default extension even on a stored path; for example,
        // "Out\Title.old" becomes "Out\Title" plus DefaultExtension.
        playlistPath = Path.ChangeExtension(playlistPath, config.PlaylistFormat.DefaultExtension);
        playlistPath = SelectPlaylistPath(playlistPath, config.PlaylistFormat);
        if (playlistPath == null)
          return false;

        config.PlaylistPath = playlistPath;
      }

      var checkedTracks = new Dictionary<Track, TrackTag>();

      // Keeps only checked tracks, each with the tag already held in TrackTags under its
      // TrackInfo.
      foreach (var track in config.Tracks) {
        if (track.Checked) {
          checkedTracks.Add(track, config.TrackTags[track.TrackInfo]);
        }
      }

      config.SetTracksAndTags(checkedTracks, true);

      // The paths checked are those that ExtractBackgroundWorker derives from the narrowed config.
      if (!CheckAndConfirmOverwriteFiles(ExtractBackgroundWorker.GetOutputFilePaths(config)))
        return false;

      return true;
    }
  }
}
