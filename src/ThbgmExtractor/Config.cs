/*
 * Keeps the application's saved settings in static fields, grouped by nested classes, and moves
 * them to and from one INI file named DefaultConfigFileName in a given directory. Load reads the
 * file through Open and passes the parsed document to each group's LoadFrom. The product overload
 * does the same for per-product install paths, which need the product list. Save builds a fresh
 * document from every group's SaveTo and writes it to the path the last Open recorded, so a Load
 * must run first. The dialog helpers fill dialogs from these fields and copy values back only when
 * the user confirms with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Selraren;
using Selraren.Formats.Ini;
using Selraren.Formats.Playlists;
using Selraren.Formats.Thbgm;
using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  public static class Config {
    #region "constants"
    internal const string DefaultConfigFileName = "ThbgmExtractor.ini";
    #endregion

    #region "fields (private)"
    /// <summary>
    /// Set by every Open call, even when the file is missing, so Save can later create the file at
    /// the same place. It is null until some Load has run.
    /// </summary>
    private static string configFilePath;
    #endregion

    #region "load/save (internal)"
    /// <summary>
    /// Resolves the file path, then parses the file and hands the document to the action. A missing
    /// file, or any exception from parsing or from the action, is only written to the console, so
    /// loading never throws. Fields the action set before a failure keep their new values.
    /// </summary>
    private static void Open(string searchDirectory, Action<IniDocument> action)
    {
      configFilePath = Path.Combine(searchDirectory, DefaultConfigFileName);

      if (!File.Exists(configFilePath)) {
        Console.WriteLine("configuration file '{0}' not found", configFilePath);
        return;
      }

      try {
        // Parsed with the culture-sensitive, case-sensitive comparer that Save also uses for its
        // new document.
        action(IniDocument.Load(configFilePath, StringComparer.CurrentCulture));
      }
      catch (Exception ex) {
        Console.WriteLine("error in configuration file '{0}'", configFilePath);
        Console.WriteLine(ex);
      }
    }

    /// <summary>
    /// Reads the general settings group by group in this order. An exception in one group's
    /// LoadFrom skips every group after it, because Open catches it outside the lambda.
    /// </summary>
    public static void Load(string searchDirectory)
    {
      Open(
        searchDirectory,
        document => {
          RecentFiles.LoadFrom(document);
          MainDialogState.LoadFrom(document);
          ExtractionConfigDefaults.LoadFrom(document);
          CollectiveEffectEditDefaults.LoadFrom(document);
          TrackFormatInfoDefaults.LoadFrom(document);
        }
      );
    }

    /// <summary>
    /// Opens the file again and reads only the per-product install paths into the given products.
    /// </summary>
    public static void Load(
      string searchDirectory,
      ReadOnlyCollection<ProductInfo> products
    )
    {
      Open(
        searchDirectory,
        document => {
          UserEnvironmentProductInfoes.LoadFrom(document, products);
        }
      );
    }

    /// <summary>
    /// Every group, product paths included, is written into a new document, so keys that are no
    /// longer produced do not survive. Any exception here is swallowed without a message, unlike
    /// Open, which reports to the console.
    /// </summary>
    public static void Save(ReadOnlyCollection<ProductInfo> products)
    {
      try {
        var document = new IniDocument(StringComparer.CurrentCulture);

        RecentFiles.SaveTo(document);
        MainDialogState.SaveTo(document);
        ExtractionConfigDefaults.SaveTo(document);
        CollectiveEffectEditDefaults.SaveTo(document);
        TrackFormatInfoDefaults.SaveTo(document);
        UserEnvironmentProductInfoes.SaveTo(document, products);

        document.Save(configFilePath);
      }
      catch {
      }
    }
    #endregion

    #region "class RecentFiles"
    /// <summary>
    /// Most-recently-used list of extraction config files, newest first and capped at MaxEntries.
    /// Every access locks the list's SyncRoot, so the list is never read while it is being changed.
    /// </summary>
    public static class RecentFiles {
      #region "constants"
      private const string SectionName = "RecentFiles";
      private const int MaxEntries = 10;
      #endregion

      #region "fields (private)"
      private static List<string> ExtractionConfigFiles = new List<string>();
      #endregion

      #region "control (public static)"
      public static void ClearExtractionConfigFiles()
      {
        lock (((ICollection)ExtractionConfigFiles).SyncRoot) {
          ExtractionConfigFiles.Clear();
        }
      }

      public static void AddExtractionConfigFile(string file)
      {
        AddExtractionConfigFile(file, true);
      }

      /// <summary>
      /// A path already in the list is moved rather than duplicated. The last entry is dropped only
      /// when the path is new and the list already holds MaxEntries. Example: with 10 entries and a
      /// new file, index 9 is removed and the file becomes index 0, so the count stays 10. With
      /// insert false the file is appended instead, which LoadFrom relies on.
      /// </summary>
      private static void AddExtractionConfigFile(string file, bool insert)
      {
        lock (((ICollection)ExtractionConfigFiles).SyncRoot) {
          if (ExtractionConfigFiles.Contains(file))
            ExtractionConfigFiles.Remove(file);
          else if (MaxEntries <= ExtractionConfigFiles.Count)
            ExtractionConfigFiles.RemoveAt(ExtractionConfigFiles.Count - 1);

          if (insert)
            ExtractionConfigFiles.Insert(0, file);
          else
            ExtractionConfigFiles.Add(file);
        }
      }

      /// <summary>
      /// Returns a copy taken under the lock, so callers can iterate it while the list changes.
      /// </summary>
      public static string[] GetExtractionConfigFiles()
      {
        lock (((ICollection)ExtractionConfigFiles).SyncRoot) {
          return ExtractionConfigFiles.ToArray();
        }
      }
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document)
      {
        // Copied into a list so the entries can be sorted without touching the document.
        var entries = new List<KeyValuePair<string, string>>(document[SectionName].Entries);

        // Sorting by key restores the saved order, because SaveTo numbers at most 10 entries from
        // 0 to 9 and single digits sort as written. Entries are appended in that order, so
        // ExtractionConfigFile0 ends up as the newest file.
        entries.Sort((x, y) => string.Compare(x.Key, y.Key));

        foreach (var entry in entries) {
          // Keys without the ExtractionConfigFile prefix are ignored, and so are paths that no
          // longer exist on disk.
          if (
            entry.Key.StartsWith("ExtractionConfigFile", StringComparison.Ordinal) &&
            File.Exists(entry.Value)
          ) {
            AddExtractionConfigFile(entry.Value, false);
          }
        }
      }

      internal static void SaveTo(IniDocument document)
      {
        var section = document[SectionName];
        var files = GetExtractionConfigFiles();

        // Index 0 is the newest file, which matches the order LoadFrom rebuilds.
        for (var i = 0; i < files.Length; i++)
          section[string.Format("ExtractionConfigFile{0}", i)] = files[i];
      }
      #endregion
    }
    #endregion

    #region "class MainDialogState"
    /// <summary>
    /// Remembers the main dialog's window placement and player settings between runs. Store and
    /// Restore copy them from and to a MainDialog, while LoadFrom and SaveTo move them to and from
    /// the INI section.
    /// </summary>
    public static class MainDialogState {
      #region "constants"
      private const string SectionName = "MainDialogStates";
      /// <summary>
      /// Restore ignores saved bounds that are smaller than this in either dimension. That includes
      /// the empty rectangle that results when nothing was saved.
      /// </summary>
      private static readonly Size MinimumSize = new Size(640, 320);
      #endregion

      #region "fields (public static)"
      public static Rectangle Bounds = Rectangle.Empty;
      public static FormWindowState WindowState = FormWindowState.Normal;

      public static int PlayerVolume = 75;
      public static bool PlayerRepeat = false;
      public static bool PlayerWaveFormAutoScroll = false;
      public static int PlayerWaveFormZoomScale = 1;
      #endregion

      #region "load/save (public static)"
      public static void Store(MainDialog dialog)
      {
        // When the window is maximized or minimized, RestoreBounds gives its normal-state position
        // and size, so those are what get saved.
        if (dialog.WindowState == FormWindowState.Normal)
          Bounds = dialog.Bounds;
        else
          Bounds = dialog.RestoreBounds;

        WindowState = dialog.WindowState;

        PlayerVolume = dialog.Player.Volume;
        PlayerRepeat = dialog.Player.Repeat;
        PlayerWaveFormZoomScale = dialog.Player.WaveFormZoomScale;
        PlayerWaveFormAutoScroll = dialog.Player.WaveFormAutoScroll;
      }

      public static void Restore(MainDialog dialog)
      {
        if (
          MinimumSize.Width <= Bounds.Width &&
          MinimumSize.Height <= Bounds.Height
        ) {
          dialog.Bounds = Bounds;
        }
        // A minimized state is not reapplied, so the window never starts minimized.
        if (WindowState != FormWindowState.Minimized)
          dialog.WindowState = WindowState;

        // A volume outside 0 to 100 leaves the player's current volume unchanged. The other player
        // values are applied without checks.
        if (0 <= PlayerVolume && PlayerVolume <= 100)
          dialog.Player.Volume = PlayerVolume;

        dialog.Player.Repeat = PlayerRepeat;
        dialog.Player.WaveFormAutoScroll = PlayerWaveFormAutoScroll;
        dialog.Player.WaveFormZoomScale = PlayerWaveFormZoomScale;
      }
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document)
      {
        var section = document[SectionName];
        int left, top, width, height;

        // Missing keys fall back to the empty rectangle's zeros, which Restore then rejects as
        // smaller than MinimumSize.
        left = section.Get("Bounds.Left", Rectangle.Empty.Left, s => int.Parse(s));
        top = section.Get("Bounds.Top", Rectangle.Empty.Top, s => int.Parse(s));
        width = section.Get("Bounds.Width", Rectangle.Empty.Width, s => int.Parse(s));
        height  = section.Get("Bounds.Height", Rectangle.Empty.Height, s => int.Parse(s));

        Bounds = new Rectangle(left, top, width, height);

        WindowState = section.Get("WindowState", FormWindowState.Normal, s => EnumUtils.Parse<FormWindowState>(s));

        PlayerVolume = section.Get("Player.Volume", 75, s => int.Parse(s));
        PlayerRepeat = section.Get("Player.Repeat", false, s => bool.Parse(s));
        PlayerWaveFormAutoScroll = section.Get("Player.WaveFormAutoScroll", false, s => bool.Parse(s));
        PlayerWaveFormZoomScale = section.Get("Player.WaveFormZoomScale", 1, s => int.Parse(s));
      }

      internal static void SaveTo(IniDocument document)
      {
        var section = document[SectionName];

        // Values are written with ToString so the matching Parse calls in LoadFrom can read them
        // back. Bools become True or False, which bool.Parse accepts.
        section["Bounds.Left"] = Bounds.Left.ToString();
        section["Bounds.Top"] = Bounds.Top.ToString();
        section["Bounds.Width"] = Bounds.Width.ToString();
        section["Bounds.Height"] = Bounds.Height.ToString();

        section["WindowState"] = WindowState.ToString();
 
        section["Player.Volume"] = PlayerVolume.ToString();
        section["Player.Repeat"] = PlayerRepeat.ToString();
        section["Player.WaveFormAutoScroll"] = PlayerWaveFormAutoScroll.ToString();
        section["Player.WaveFormZoomScale"] = PlayerWaveFormZoomScale.ToString();
      }
      #endregion
    }
    #endregion

    #region "class ExtractionConfigDefaults"
    /// <summary>
    /// Default extraction settings kept across runs. Store copies them from an ExtractionConfig.
    /// </summary>
    public static class ExtractionConfigDefaults {
      #region "constants"
      private const string SectionName = "ExtractionConfigDefaults";
      #endregion

      #region "fields (public static)"
      public static bool SaveSourceAfterEncode = false;
      public static EncoderConfig EncoderConfig = EncoderConfig.Empty;
      public static PlaylistFormat PlaylistFormat = null;
      public static bool EnableTagging = true;
      public static TagFormat TagFormat = TagFormat.WavRiffInfoOnly;
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document)
      {
        var section = document[SectionName];

        // Each Get is given the current field value as its fallback, so the built-in default
        // serves when the key is absent.
        SaveSourceAfterEncode = section.Get("SaveSourceAfterEncode", SaveSourceAfterEncode, s => Convert.ToBoolean(s));

        var encoderConfigName = section["EncoderConfig"];
        // Encoder configs are stored by name and looked up among ThbgmExtractor.EncoderConfigs. An
        // unknown name yields EncoderConfig.Empty rather than null.
        EncoderConfig = (
          ThbgmExtractor.EncoderConfigs.FirstOrDefault(c => c.Name == encoderConfigName) ??
          EncoderConfig.Empty
        );

        var playlistFormatName = section["PlaylistFormat"];
        // Unlike the encoder config, an unknown playlist format name keeps the current value,
        // which is null unless it was set earlier.
        PlaylistFormat = (
          PlaylistFormat.Formats.FirstOrDefault(format => format.Name == playlistFormatName) ??
          PlaylistFormat
        );

        EnableTagging = section.Get("EnableTagging", EnableTagging, s => Convert.ToBoolean(s));
        TagFormat = section.Get("TagFormat", TagFormat, s => EnumUtils.Parse<TagFormat>(s));
      }

      internal static void SaveTo(IniDocument document)
      {
        var section = document[SectionName];

        section["SaveSourceAfterEncode"] = SaveSourceAfterEncode.ToString();

        // Null and Empty encoder configs are both written as an empty string.
        section["EncoderConfig"] = EncoderConfig == null || EncoderConfig == EncoderConfig.Empty ? string.Empty : EncoderConfig.Name;
        section["PlaylistFormat"] = PlaylistFormat == null ? string.Empty : PlaylistFormat.Name;
        section["EnableTagging"] = EnableTagging.ToString();
        section["TagFormat"] = TagFormat.ToString();
      }
      #endregion

      #region "store settings to config (internal static)"
      internal static void Store(ExtractionConfig config)
      {
        SaveSourceAfterEncode = config.SaveSourceAfterEncode;
        // A null encoder config is turned into Empty, so Store never leaves the field null.
        EncoderConfig = config.EncoderConfig ?? EncoderConfig.Empty;
        PlaylistFormat = config.PlaylistFormat;
        EnableTagging = config.EnableTagging;
        TagFormat = config.TagFormat;
      }
      #endregion
    }
    #endregion

    #region "class CollectiveEffectEditDefaults"
    /// <summary>
    /// Defaults for the collective effect edit dialog: repeat count, fade curve and timing.
    /// OpenConfigAppliedDialog fills a dialog from them and takes the user's values back on OK, and
    /// the INI section keeps them across runs.
    /// </summary>
    public static class CollectiveEffectEditDefaults {
      #region "constants"
      private const string SectionName = "CollectiveEffectEditDefaults";
      #endregion

      #region "fields (public static)"
      public static EffectLengthBasis EffectLengthBasis = EffectLengthBasis.TimesToRepeat;
      public static FadingCurveType FadingCurveType = FadingCurveType.Asymmetric;
      public static double FadingCurveCoefficient = 1;
      public static int TimesToRepeat = 2;
      public static TimeSpan FadingStart = TimeSpan.FromMinutes(5);
      public static TimeSpan FadingOffset = TimeSpan.Zero;
      public static TimeSpan FadingLength = TimeSpan.FromSeconds(20);
      public static TimeSpan TotalLength = TimeSpan.FromMinutes(5);
      public static TimeSpan TrailingSilenceLength = TimeSpan.Zero;
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document)
      {
        var section = document[SectionName];

        EffectLengthBasis = section.Get("EffectLengthBasis", EffectLengthBasis, s => EnumUtils.Parse<EffectLengthBasis>(s));
        FadingCurveType = section.Get("FadingCurveType", FadingCurveType, s => EnumUtils.Parse<FadingCurveType>(s));
        FadingCurveCoefficient = section.Get("FadingCurveCoefficient", FadingCurveCoefficient, s => Convert.ToDouble(s));
        TimesToRepeat = section.Get("TimesToRepeat", TimesToRepeat, s => Convert.ToInt32(s));

        // Every length except FadingOffset goes through ParsePositive, so a negative stored value
        // becomes zero, while FadingOffset may stay negative. Missing or unparsable text keeps the
        // current value.
        FadingStart = TimeSpanUtils.ParsePositive(section["FadingStart"], FadingStart);
        FadingOffset = TimeSpanUtils.Parse(section["FadingOffset"], FadingOffset);
        FadingLength = TimeSpanUtils.ParsePositive(section["FadingLength"], FadingLength);
        TotalLength = TimeSpanUtils.ParsePositive(section["TotalLength"], TotalLength);
        TrailingSilenceLength = TimeSpanUtils.ParsePositive(section["TrailingSilenceLength"], TrailingSilenceLength);

        // The range checks run after parsing, because the parsers accept any double or int. NaN
        // and infinities reset the coefficient to 1, and a negative repeat count becomes 0.
        if (
          double.IsNaN(FadingCurveCoefficient) ||
          double.IsInfinity(FadingCurveCoefficient)
        ) {
          FadingCurveCoefficient = 1.0;
        }
        if (TimesToRepeat < 0)
          TimesToRepeat = 0;
      }

      internal static void SaveTo(IniDocument document)
      {
        var section = document[SectionName];

        section["EffectLengthBasis"] = EffectLengthBasis.ToString();
        section["FadingCurveType"] = FadingCurveType.ToString();
        // Written with culture-dependent ToString and read back with Convert, which also uses the
        // current culture, so values round-trip under the same culture settings.
        section["FadingCurveCoefficient"] = FadingCurveCoefficient.ToString();
        section["TimesToRepeat"] = TimesToRepeat.ToString();

        section["FadingStart"] = FadingStart.ToString();
        section["FadingOffset"] = FadingOffset.ToString();
        section["FadingLength"] = FadingLength.ToString();
        section["TotalLength"] = TotalLength.ToString();
        section["TrailingSilenceLength"] = TrailingSilenceLength.ToString();
      }
      #endregion

      #region "open dialog with configured settings (internal static)"
      /// <summary>
      /// Fills a new dialog with the defaults, lets the caller show and use it, and stores the
      /// dialog's values back only when it closed with OK. The dialog is disposed on return, so the
      /// action must finish all its work with it first.
      /// </summary>
      internal static void OpenConfigAppliedDialog(Action<CollectiveEffectEditDialog> action)
      {
        using (var dialog = new CollectiveEffectEditDialog()) {
          Apply(dialog);
          action(dialog);
          if (dialog.DialogResult == DialogResult.OK)
            Store(dialog);
        }
      }
      #endregion

      #region "apply settings to dialog (internal static)"
      internal static void Apply(CollectiveEffectEditDialog dialog)
      {
        dialog.EffectLengthBasis = EffectLengthBasis;
        dialog.TimesToRepeat = TimesToRepeat;
        dialog.FadingStart = FadingStart;
        dialog.FadingOffset = FadingOffset;
        dialog.FadingLength = FadingLength;
        dialog.TotalLength = TotalLength;
        dialog.TrailingSilenceLength = TrailingSilenceLength;
        dialog.SetFadingCurveValues(FadingCurveType, FadingCurveCoefficient);
      }
      #endregion

      #region "store dialog contents to settings (internal static)"
      internal static void Store(CollectiveEffectEditDialog dialog)
      {
        EffectLengthBasis = dialog.EffectLengthBasis;
        FadingCurveType = dialog.FadingCurveType;
        FadingCurveCoefficient = dialog.FadingCurveCoefficient;
        TimesToRepeat = dialog.TimesToRepeat;
        FadingStart = dialog.FadingStart;
        FadingOffset = dialog.FadingOffset;
        FadingLength = dialog.FadingLength;
        TotalLength = dialog.TotalLength;
        TrailingSilenceLength = dialog.TrailingSilenceLength;
      }
      #endregion
    }
    #endregion

    #region "class TrackFormatInfoDefaults"
    /// <summary>
    /// Default output file name pattern and track formatting options for the collective track tag
    /// edit dialog, kept across runs.
    /// </summary>
    public static class TrackFormatInfoDefaults {
      #region "constants"
      private const string SectionName = "TrackFormatInfoDefaults";
      #endregion

      #region "fields (public static)"
      public static string DefaultOutputFileName = "$trackno. $title";

      public static TrackFormatInfo TrackFormatInfo = new TrackFormatInfo() {
        ZeroPadding = true,
        TitleUnificationOptions = TitleUnificationOptions.ReplaceKatakanaChoonpuWithEntity | TitleUnificationOptions.DoubleByte | TitleUnificationOptions.Katakana,
      };
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document)
      {
        var section = document[SectionName];

        DefaultOutputFileName = section.Get("DefaultOutputFileName", DefaultOutputFileName);
        // Only these two options are saved, and the shared TrackFormatInfo object is updated in
        // place rather than replaced.
        TrackFormatInfo.TitleUnificationOptions = section.Get("TitleUnificationOptions", TrackFormatInfo.TitleUnificationOptions, s => EnumUtils.Parse<TitleUnificationOptions>(s));
        TrackFormatInfo.ZeroPadding = section.Get("ZeroPadding", TrackFormatInfo.ZeroPadding, s => Convert.ToBoolean(s));
      }

      internal static void SaveTo(IniDocument document)
      {
        var section = document[SectionName];

        section["DefaultOutputFileName"] = DefaultOutputFileName;
        section["TitleUnificationOptions"] = TrackFormatInfo.TitleUnificationOptions.ToString();
        section["ZeroPadding"] = TrackFormatInfo.ZeroPadding.ToString();
      }
      #endregion

      #region "open dialog with configured values (internal static)"
      /// <summary>
      /// Same flow as the effect dialog: apply the defaults, run the caller's action, store the
      /// values back only on OK, then dispose the dialog.
      /// </summary>
      internal static void OpenConfigAppliedCollectiveTrackTagEditDialog(Action<CollectiveTrackTagEditDialog> action)
      {
        using (CollectiveTrackTagEditDialog dialog = new CollectiveTrackTagEditDialog()) {
          Apply(dialog);
          action(dialog);
          if (dialog.DialogResult == DialogResult.OK)
            Store(dialog);
        }
      }
      #endregion

      #region "apply settings to dialog (internal static)"
      internal static void Apply(CollectiveTrackTagEditDialog dialog)
      {
        dialog.OutputFileName = DefaultOutputFileName;
        // A clone is handed to the dialog, so edits in a cancelled dialog never reach the stored
        // defaults.
        dialog.TrackFormatInfo = TrackFormatInfo.Clone();
      }
      #endregion

      #region "store dialog contents to settings (internal static)"
      internal static void Store(CollectiveTrackTagEditDialog dialog)
      {
        DefaultOutputFileName = dialog.OutputFileName;

        // A null value from the dialog resets to a new TrackFormatInfo. Otherwise a clone is kept,
        // so the stored defaults do not share the dialog's object.
        if (dialog.TrackFormatInfo == null)
          TrackFormatInfo = new TrackFormatInfo();
        else
          TrackFormatInfo = dialog.TrackFormatInfo.Clone();
      }
      #endregion
    }
    #endregion

    #region "class UserEnvironmentProductInfoes"
    /// <summary>
    /// Saves each product's installed BGM source path in a section of its own, named sectionPrefix
    /// followed by the product title.
    /// </summary>
    public static class UserEnvironmentProductInfoes {
      #region "constants"
      private const string sectionPrefix = "ProductInfo:";
      #endregion

      #region "product info name <=> section name conversion (private static)"
      /// <summary>
      /// A product with no title gets no section, and SaveTo skips it when it sees null.
      /// </summary>
      private static string GetSectionNameFrom(ProductInfo product)
      {
        if (string.IsNullOrEmpty(product.Title))
          return null;
        else
          return sectionPrefix + product.Title;
      }

      /// <summary>
      /// Returns null for sections without the prefix, such as the other groups' sections.
      /// </summary>
      private static string GetProductTitleFrom(string sectionName)
      {
        if (sectionName.StartsWith(sectionPrefix, StringComparison.Ordinal))
          return sectionName.Substring(sectionPrefix.Length);
        else
          return null;
      }
      #endregion

      #region "load/save (internal static)"
      internal static void LoadFrom(IniDocument document, ReadOnlyCollection<ProductInfo> products)
      {
        // Every section in the document is checked. A section maps to the first product whose
        // title equals the text after the prefix.
        foreach (IniSection section in document) {
          var title = GetProductTitleFrom(section.Name);
          var product = products.Where(p => p.Title == title).FirstOrDefault();
          if (product != null) {
            var sourcePath = section["InstalledBgmSourcePath"];
            // A path is applied only if the file still exists. Otherwise the product keeps
            // whatever path it already had.
            if (File.Exists(sourcePath))
              product.InstalledBgmSourcePath = sourcePath;
          }
        }
      }

      internal static void SaveTo(IniDocument document, ReadOnlyCollection<ProductInfo> products)
      {
        foreach (var product in products) {
          var sectionName = GetSectionNameFrom(product);
          if (sectionName != null) {
            // An entry is written only for a non-empty path, and a section left without entries is
            // removed again, so no empty section is saved.
            var section = document[sectionName];
            if (!string.IsNullOrEmpty(product.InstalledBgmSourcePath))
              section["InstalledBgmSourcePath"] = product.InstalledBgmSourcePath;
            if (section.Entries.Count == 0)
              document.Remove(section.Name);
          }
        }
      }
      #endregion
    }
    #endregion
  }
}
