/*
 * Holds the settings for one BGM extraction job and moves them to and from disk. Product, source
 * path, output naming, encoder, playlist, tagging and the per-track effects and tags are held
 * together. Each public setter raises a cancellable PropertyChanging event and then
 * PropertyChanged. Tracks and TrackTags stay paired: every track's TrackInfo keys exactly one
 * TrackTag, and Tracks, Clone, SetTracksAndTags and both loaders rebuild both together. The INI
 * pair Save/LoadFrom round-trips the whole job. SaveAsTHxxBGMFadeoutSettings and the .fsx loader
 * exchange only the product, loop counts and fade data in an XML layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Selraren;
using Selraren.IO;

using Selraren.Collections;
using Selraren.Formats.Ini;
using Selraren.Formats.Playlists;
using Selraren.Formats.Thbgm;
using Selraren.Xml;

using Selraren.Windows.Forms.ThbgmPlayer;

namespace Selraren.Applications.ThbgmExtractor {
  /// <summary>
  /// Defaults come from Config.TrackFormatInfoDefaults and Config.ExtractionConfigDefaults. The
  /// format info is cloned so edits here do not change the shared default instance.
  /// </summary>
  public class ExtractionConfig : ICloneable, INotifyPropertyChanging, INotifyPropertyChanged, ITrackFormatProvider {
    public static readonly string FileExtension = ".ini";
    public static readonly string THxxBGMFadeoutSettingsFileExtension = ".fsx";

    ProductInfo product;
    string bgmSourcePath;
    string outputDirectory;
    string playlistPath;
    TrackFormatInfo trackFormatInfo = Config.TrackFormatInfoDefaults.TrackFormatInfo.Clone();
    string defaultOutputFileName = Config.TrackFormatInfoDefaults.DefaultOutputFileName;
    EncoderConfig encoderConfig = Config.ExtractionConfigDefaults.EncoderConfig;
    bool saveSourceAfterEncode = Config.ExtractionConfigDefaults.SaveSourceAfterEncode;
    PlaylistFormat playlistFormat = Config.ExtractionConfigDefaults.PlaylistFormat;
    /// <summary>
    /// Starts as an empty read-only list, not null, so Save and AreAnyTracksDirty can enumerate a
    /// new instance without null checks.
    /// </summary>
    ReadOnlyCollection<Track> tracks = Array.AsReadOnly(EmptyArray<Track>.Instance);
    bool enableTagging = Config.ExtractionConfigDefaults.EnableTagging;
    TagFormat tagFormat = Config.ExtractionConfigDefaults.TagFormat;
    /// <summary>
    /// Keyed by TrackInfo. Save and Clone index it with each track's TrackInfo, so a track without
    /// a matching tag makes them throw KeyNotFoundException.
    /// </summary>
    IDictionary<TrackInfo, TrackTag> trackTags = new Dictionary<TrackInfo, TrackTag>().AsReadOnly<TrackInfo, TrackTag>();

    public event PropertyChangingEventHandler PropertyChanging;
    public event PropertyChangedEventHandler PropertyChanged;

    public ProductInfo Product {
      get { return product; }
      set {
        // Each setter below follows the same pattern. An equal value returns early without events.
        // Otherwise PropertyChanging is raised and the field is assigned, with PropertyChanged
        // raised, only if no handler cancelled.
        if (product == value)
          return;

        if (OnPropertyChanging("Product")) {
          product = value;
          OnPropertyChanged("Product");
        }
      }
    }

    public string BgmSourcePath {
      get { return bgmSourcePath; }
      set {
        if (bgmSourcePath == value)
          return;

        if (OnPropertyChanging("BgmSourcePath")) {
          bgmSourcePath = value;
          OnPropertyChanged("BgmSourcePath");
        }
      }
    }

    public string OutputDirectory {
      get { return outputDirectory; }
      set {
        if (outputDirectory == value)
          return;

        if (OnPropertyChanging("OutputDirectory")) {
          outputDirectory = value;
          OnPropertyChanged("OutputDirectory");
        }
      }
    }

    public TrackFormatInfo TrackFormatInfo {
      get { return trackFormatInfo; }
      set {
        if (trackFormatInfo == value)
          return;

        if (OnPropertyChanging("TrackFormatInfo")) {
          trackFormatInfo = value;
          OnPropertyChanged("TrackFormatInfo");
        }
      }
    }

    /// <summary>
    /// Exposes the live format object itself, so a provider sees later changes made to it through
    /// this config.
    /// </summary>
    TrackFormatInfo ITrackFormatProvider.FormatProvider {
      get { return this.trackFormatInfo; }
    }

    public string DefaultOutputFileName {
      get { return defaultOutputFileName; }
      set {
        if (defaultOutputFileName == value)
          return;

        if (OnPropertyChanging("DefaultOutputFileName")) {
          defaultOutputFileName = value;
          OnPropertyChanged("DefaultOutputFileName");
        }
      }
    }

    public EncoderConfig EncoderConfig {
      get { return encoderConfig; }
      set {
        if (encoderConfig == value)
          return;

        if (OnPropertyChanging("EncoderConfig")) {
          encoderConfig = value;
          OnPropertyChanged("EncoderConfig");
        }
      }
    }

    public bool SaveSourceAfterEncode {
      get { return saveSourceAfterEncode; }
      set {
        if (saveSourceAfterEncode == value)
          return;

        if (OnPropertyChanging("SaveSourceAfterEncode")) {
          saveSourceAfterEncode = value;
          OnPropertyChanged("SaveSourceAfterEncode");
        }
      }
    }

    public PlaylistFormat PlaylistFormat {
      get { return playlistFormat; }
      set {
        if (playlistFormat == value)
          return;

        if (OnPropertyChanging("PlaylistFormat")) {
          playlistFormat = value;
          OnPropertyChanged("PlaylistFormat");
        }
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA2227:コレクション プロパティは読み取り専用にしてください")]
    public string PlaylistPath {
      get { return playlistPath; }
      set {
        if (playlistPath == value)
          return;

        if (OnPropertyChanging("PlaylistPath")) {
          playlistPath = value;
          OnPropertyChanged("PlaylistPath");
        }
      }
    }

    public ReadOnlyCollection<Track> Tracks {
      get { return tracks; }
      set {
        // Null is rejected before the equality check, so the collection is never null once
        // constructed.
        if (value == null)
          throw new ArgumentNullException("Tracks");

        if (tracks == value)
          return;

        if (OnPropertyChanging("Tracks")) {
          tracks = value;

          // Every track gets a fresh TrackTag built from its TrackInfo, so any previous tag edits
          // are discarded. Two tracks sharing a TrackInfo make ToDictionary throw
          // ArgumentException after tracks has already been replaced.
          this.trackTags = tracks
            .Select(t => new TrackTag(t.TrackInfo, this))
            .ToDictionary(tt => tt.TrackInfo);

          OnPropertyChanged("Tracks");
        }
      }
    }

    public bool EnableTagging {
      get { return enableTagging; }
      set {
        if (enableTagging == value)
          return;

        if (OnPropertyChanging("EnableTagging")) {
          enableTagging = value;
          OnPropertyChanged("EnableTagging");
        }
      }
    }

    public TagFormat TagFormat {
      get { return tagFormat; }
      set {
        if (tagFormat == value)
          return;

        if (OnPropertyChanging("TagFormat")) {
          tagFormat = value;
          OnPropertyChanged("TagFormat");
        }
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA2227:コレクション プロパティは読み取り専用にしてください")]
    public IDictionary<TrackInfo, TrackTag> TrackTags {
      get { return trackTags; }
    }

    public bool AreAnyTracksDirty {
      get {
        // Dirty means either a track or its tag has changed. Tracks are scanned first, and the
        // first dirty item found ends the search.
        if (tracks == null)
          return false;

        foreach (var track in tracks) {
          if (track.IsDirty)
            return true;
        }

        foreach (var trackTag in this.trackTags.Values) {
          if (trackTag.IsDirty)
            return true;
        }

        return false;
      }
    }

    #region "ICloneable"
    object ICloneable.Clone() {
      return this.Clone();
    }

    public virtual ExtractionConfig Clone()
    {
      // MemberwiseClone copies references only, so each mutable member is replaced below. Value
      // fields, strings, product, encoder and playlist format stay shared with the original.
      var cloned = (ExtractionConfig)MemberwiseClone();

      cloned.trackFormatInfo = this.trackFormatInfo.Clone();
      cloned.tracks = this.tracks.Select(t => t.Clone()).ToList().AsReadOnly();

      // Tags are looked up by the cloned tracks' TrackInfo, so each cloned track must keep a
      // TrackInfo that is a key in this config's map. Clone(cloned) ties each copied tag to the
      // new config rather than to this one.
      cloned.trackTags = cloned.tracks
        .Select(t => this.trackTags[t.TrackInfo].Clone(cloned))
        .ToDictionary(tt => tt.TrackInfo);

      // The event fields were copied by MemberwiseClone. Clearing them keeps subscribers of the
      // original from being notified about changes made to the clone.
      cloned.PropertyChanged = null;
      cloned.PropertyChanging = null;

      return cloned;
    }
    #endregion

    public void ClearTracks()
    {
      // Despite the name, no track is removed. Only the dirty flags of every track and tag are
      // reset, so AreAnyTracksDirty reports false afterwards.
      if (tracks == null)
        return;

      foreach (var track in tracks) {
        track.ClearDirty();
      }

      foreach (var trackTag in this.trackTags.Values) {
        trackTag.ClearDirty();
      }
    }

    /// <summary>
    /// Replaces tracks and tags directly through the fields, so no PropertyChanging or
    /// PropertyChanged event is raised and nothing can cancel the change. Track order follows the
    /// dictionary's enumeration order.
    /// </summary>
    public void SetTracksAndTags(Dictionary<Track, TrackTag> tracksAndTags, bool clone)
    {
      var newTracks = new List<Track>();
      var newTrackTags = new Dictionary<TrackInfo, TrackTag>();

      // With clone set, each track is copied and its tag cloned against this config. Without it,
      // the caller's objects are shared and later edits to them show up here. A repeated TrackInfo
      // makes Add throw ArgumentException partway through.
      if (clone) {
        foreach (var item in tracksAndTags) {
          var clonedTrack = item.Key.Clone();
          newTracks.Add(clonedTrack);
          newTrackTags.Add(clonedTrack.TrackInfo, item.Value.Clone(this));
        }
      }
      else {
        foreach (var item in tracksAndTags) {
          newTracks.Add(item.Key);
          newTrackTags.Add(item.Key.TrackInfo, item.Value);
        }
      }

      this.tracks = newTracks.AsReadOnly();
      this.trackTags = newTrackTags.AsReadOnly();
    }

    public void Save(string file)
    {
      var config = new IniDocument(StringComparer.CurrentCulture);

      // The writing application's version goes into the default section. LoadFromCore reads it
      // back to decide whether the 1.4 migration applies.
      config.DefaultSection["Version"] = Application.ProductVersion;

      var settings = config["ExtractionConfig"];

      // A null product throws NullReferenceException here, before anything is written to disk.
      settings["Product"]               = product.Title;
      settings["BgmSourcePath"]         = bgmSourcePath;
      settings["OutputDirectory"]       = outputDirectory;

      settings["DefaultOutputFileName"]       = this.defaultOutputFileName;
      settings["TrackFormatInfo.ZeroPadding"] = this.trackFormatInfo.ZeroPadding.ToString();

      settings["TrackFormatInfo.TitleUnificationOptions"] = this.trackFormatInfo.TitleUnificationOptions.ToString();

      settings["SaveSourceAfterEncode"] = this.saveSourceAfterEncode.ToString();
      // An empty encoder or a null playlist format is written as an empty string. On load, no name
      // matches it, so the encoder becomes EncoderConfig.Empty and the playlist format keeps its
      // default.
      settings["EncoderConfig"]         = EncoderConfig.IsNullOrEmpty(encoderConfig) ? string.Empty : encoderConfig.Name;
      settings["PlaylistFormat"]        = this.playlistFormat == null ? string.Empty : this.playlistFormat.Name;
      settings["PlaylistPath"]          = this.playlistPath;
      settings["EnableTagging"]         = enableTagging.ToString();
      settings["TagFormat"]             = tagFormat.ToString();

      foreach (var track in tracks) {
        // One section per track, named after its track number. For example, track 3 is written to
        // section "Track3", which is where LoadFromCore looks for it.
        var trackSettings = config[string.Format("Track{0}", track.TrackInfo.TrackNumber)];

        trackSettings["Checked"]                  = track.Checked.ToString();
        trackSettings["FadingStart"]              = track.Effect.FadingStart.ToString();
        trackSettings["FadingLength"]             = track.Effect.FadingLength.ToString();
        trackSettings["FadingCurveType"]          = track.Effect.FadingCurveType.ToString();
        trackSettings["FadingCurveCoefficient"]   = track.Effect.FadingCurveCoefficient.ToString();
        trackSettings["TrailingSilenceLength"]    = track.Effect.TrailingSilenceLength.ToString();

        var trackTag = this.trackTags[track.TrackInfo];

        trackSettings["TrackTag.OutputFileName"]  = trackTag.OutputFileName;

        trackSettings["TrackTag.Title"]         = trackTag.Title;
        trackSettings["TrackTag.Album"]         = trackTag.Album;
        // List-valued tag fields are joined into one INI value by TrackTag.GetIniFormatJoined, and
        // LoadFromCore splits them back with GetIniFormatSplitted.
        trackSettings["TrackTag.Performers"]    = TrackTag.GetIniFormatJoined(trackTag.Performers);
        trackSettings["TrackTag.AlbumArtists"]  = TrackTag.GetIniFormatJoined(trackTag.AlbumArtists);
        trackSettings["TrackTag.Composers"]     = TrackTag.GetIniFormatJoined(trackTag.Composers);
        trackSettings["TrackTag.Genres"]        = TrackTag.GetIniFormatJoined(trackTag.Genres);
        trackSettings["TrackTag.Comment"]       = trackTag.Comment;
      }

      config.Save(file);
    }

    public static ExtractionConfig LoadFrom(string file)
    {
      try {
        // A .fsx file is tried as XML first. NotSupportedException, meaning an unknown product, is
        // rethrown at once. Any other failure is swallowed, so the same file is then parsed as
        // INI.
        if (PathUtils.AreExtensionEqual(file, THxxBGMFadeoutSettingsFileExtension)) {
          try {
            return LoadFromTHxxBGMFadeoutSettings(file);
          }
          catch (NotSupportedException) {
            throw;
          }
          catch (Exception) {
          }
        }

        return LoadFromCore(file);
      }
      catch (NotSupportedException) {
        throw;
      }
      catch (Exception ex) {
        throw new InvalidDataException("invalid extraction config", ex);
      }
    }

    static ExtractionConfig LoadFromCore(string file)
    {
      var ini = IniDocument.Load(file, StringComparer.CurrentCulture);

      #pragma warning disable 618

      // Fields are mostly assigned directly instead of through the setters, so no change events
      // are raised while the object is being filled in.
      var config = new ExtractionConfig();

      var version = ParseVersion(ini.DefaultSection["Version"]);

      var settings = ini["ExtractionConfig"];

      // The product is matched by exact title. A missing or unknown title leaves it null, which
      // fails the load with NotSupportedException.
      config.Product = ThbgmExtractor.Products.FirstOrDefault(product => product.Title == settings["Product"]);

      if (config.product == null)
        throw new NotSupportedException("unsupported product");

      config.bgmSourcePath    = settings["BgmSourcePath"];
      config.outputDirectory  = settings["OutputDirectory"];

      // Starts from a new TrackFormatInfo, not the defaults clone made in the field initializer.
      // Each Get passes the current value, so the constructor's value is the fallback.
      config.trackFormatInfo                    = new TrackFormatInfo();
      config.trackFormatInfo.ZeroPadding        = settings.Get("TrackFormatInfo.ZeroPadding", config.trackFormatInfo.ZeroPadding, Convert.ToBoolean);
      config.trackFormatInfo.TitleUnificationOptions = settings.Get("TrackFormatInfo.TitleUnificationOptions", config.trackFormatInfo.TitleUnificationOptions, EnumUtils.Parse<TitleUnificationOptions>);

      config.defaultOutputFileName   = settings.Get("DefaultOutputFileName", config.defaultOutputFileName);

      config.saveSourceAfterEncode   = settings.Get("SaveSourceAfterEncode", config.saveSourceAfterEncode, Convert.ToBoolean);
      config.encoderConfig           = ThbgmExtractor.EncoderConfigs.FirstOrDefault(encoderConfig => encoderConfig.Name == settings["EncoderConfig"])
                                         ?? EncoderConfig.Empty;

      var playlistFormatName = settings["PlaylistFormat"];

      // An empty or unknown format name keeps the default playlist format set by the field
      // initializer.
      config.playlistFormat = PlaylistFormat.Formats.FirstOrDefault(format => format.Name == playlistFormatName) ?? config.playlistFormat;
      config.playlistPath   = settings["PlaylistPath"];

      config.enableTagging = settings.Get("EnableTagging", config.enableTagging, Convert.ToBoolean);
      config.tagFormat = settings.Get("TagFormat", config.tagFormat, EnumUtils.Parse<TagFormat>);

      var tracks = new List<Track>();
      var trackTags = new Dictionary<TrackInfo, TrackTag>();

      // Tracks are driven by the product's track list, not by the file. Sections for track numbers
      // the product lacks are ignored, and product tracks without a section get a plain Track and
      // a fresh TrackTag.
      foreach (var trackInfo in config.product.Tracks) {
        var trackSettings = ini.Find(string.Format("Track{0}", trackInfo.TrackNumber));
        Track track;
        TrackTag trackTag;

        if (trackSettings == null) {
          track    = new Track(trackInfo);
          trackTag = new TrackTag(trackInfo, config);
        }
        else {
          // Each effect field starts from the track's default effect, and parsed values replace it
          // one by one.
          var effect = Effect.CreateDefault(trackInfo);

          effect.FadingStart             = TimeSpanUtils.ParsePositive(trackSettings["FadingStart"], effect.FadingStart);
          effect.FadingLength            = TimeSpanUtils.ParsePositive(trackSettings["FadingLength"], effect.FadingLength);
          effect.TrailingSilenceLength   = TimeSpanUtils.ParsePositive(trackSettings["TrailingSilenceLength"], effect.TrailingSilenceLength);

          var curveType                  = trackSettings.Get("FadingCurveType", effect.FadingCurveType, EnumUtils.Parse<FadingCurveType>);
          var curveCoefficient           = trackSettings.Get("FadingCurveCoefficient", double.NaN /*out of range*/, v => Convert.ToDouble(v));

          effect.SetFadingCurve(curveType, curveCoefficient, true);

          // Checked has no fallback, so a value bool.Parse rejects fails the whole load, which
          // LoadFrom reports as InvalidDataException.
          track    = new Track(trackInfo, effect, bool.Parse(trackSettings["Checked"]));
          trackTag = new TrackTag(trackInfo, config);

          // Every tag field is seeded from the fresh TrackTag, so a key missing from the section
          // keeps the tag's own value.
          trackTag.OutputFileName = trackSettings.Get("TrackTag.OutputFileName", trackTag.OutputFileName);

          trackTag.Title        = trackSettings.Get("TrackTag.Title", trackTag.Title);
          trackTag.Album        = trackSettings.Get("TrackTag.Album", trackTag.Album);
          trackTag.Performers   = trackSettings.Get("TrackTag.Performers", trackTag.Performers, TrackTag.GetIniFormatSplitted);
          trackTag.AlbumArtists = trackSettings.Get("TrackTag.AlbumArtists", trackTag.AlbumArtists, TrackTag.GetIniFormatSplitted);
          trackTag.Composers    = trackSettings.Get("TrackTag.Composers", trackTag.Composers, TrackTag.GetIniFormatSplitted);
          trackTag.Genres       = trackSettings.Get("TrackTag.Genres", trackTag.Genres, TrackTag.GetIniFormatSplitted);
          trackTag.Comment      = trackSettings.Get("TrackTag.Comment", trackTag.Comment);

          // Loaded tag values count as the saved state, so clearing the flag keeps
          // AreAnyTracksDirty from reporting them as edits.
          trackTag.ClearDirty();
        }

        tracks.Add(track);
        trackTags.Add(trackInfo, trackTag);
      }

      config.tracks    = tracks.AsReadOnly();
      config.trackTags = trackTags.AsReadOnly();

      // Migration runs only for files written by version 1.4. A missing or unparsable Version
      // makes ParseVersion return null and skips it.
      if (version != null && version.Major == 1 && version.Minor == 4) {
        // マイグレーション(1.4 -> 1.5)
        if (settings.Entries.ContainsKey("PrependTrackNumber")) {
          // The old PrependTrackNumber flag becomes a file name pattern, and the title options are
          // reset to 0. For example, false gives "$title".
          if (settings.Get("PrependTrackNumber", true, Convert.ToBoolean))
            config.defaultOutputFileName = "$trackno. $title";
          else
            config.defaultOutputFileName = "$title";

          config.trackFormatInfo.TitleUnificationOptions = 0;
        }

        if (settings.Entries.ContainsKey("UseWaveDashInsteadOfFullWidthTilde") ||
            settings.Entries.ContainsKey("UseTwoSpacesInsteadOfIdeographicSpace"))
        {
          // A missing key counts as false, so each pair picks the old default. For example,
          // UseWaveDash true with UseTwoSpaces missing ORs in UseWaveDash | UseIdeographicSpace.
          // The options are not reset first unless PrependTrackNumber was also present.
          var useWaveDash  = settings.Get("UseWaveDashInsteadOfFullWidthTilde", false, Convert.ToBoolean);
          var useTwoSpaces = settings.Get("UseTwoSpacesInsteadOfIdeographicSpace", false, Convert.ToBoolean);

          if (useWaveDash)
            config.trackFormatInfo.TitleUnificationOptions |= TitleUnificationOptions.UseWaveDash;
          else
            config.trackFormatInfo.TitleUnificationOptions |= TitleUnificationOptions.UseFullWidthTilde;

          if (useTwoSpaces)
            config.trackFormatInfo.TitleUnificationOptions |= TitleUnificationOptions.UseTwoSpaces;
          else
            config.trackFormatInfo.TitleUnificationOptions |= TitleUnificationOptions.UseIdeographicSpace;
        }
      }

      #pragma warning restore 618

      return config;
    }

    /// <summary>
    /// Any string new Version rejects, null included, yields null instead of an exception.
    /// </summary>
    static Version ParseVersion(string version)
    {
      try {
        return new Version(version);
      }
      catch {
        return null;
      }
    }

    /// <summary>
    /// Returns true unless a handler cancelled. The args are a
    /// CancellablePropertyChangingEventArgs, so a handler must cast them to set Cancel.
    /// </summary>
    bool OnPropertyChanging(string propertyName)
    {
      var e = new CancellablePropertyChangingEventArgs(propertyName);

      OnPropertyChanging(e);

      return !e.Cancel;
    }

    protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
    {
      // The handler is copied to a local first, so an unsubscribe between the null check and the
      // call cannot make it null.
      var handler = PropertyChanging;

      if (handler != null)
        handler(this, e);
    }

    void OnPropertyChanged(string propertyName)
    {
      OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      // Same local-copy pattern as OnPropertyChanging.
      var handler = this.PropertyChanged;

      if (handler != null)
        handler(this, e);
    }

    static ExtractionConfig LoadFromTHxxBGMFadeoutSettings(string fsxFile)
    {
      var settings = new XmlDocument();
      settings.Load(fsxFile);

      var config = new ExtractionConfig();

      // An absent Guid node yields Guid.Empty, which is treated the same as an unknown product.
      Guid productGuid = settings.GetSingleNodeValueOf("/THxxBGMFadeoutSettings/Guid/text()", Guid.Empty, XmlConvert.ToGuid);

      if (productGuid == Guid.Empty)
        config.product = null;
      else
        config.product = ThbgmExtractor.Products.FirstOrDefault(product => product.THxxBGMProductGuid == productGuid);

      if (config.product == null)
        throw new NotSupportedException("unsupported product");

      // The XML holds no source path, so the product's installed or default path is used.
      config.bgmSourcePath = config.product.InstalledOrDefaultBgmSourcePath;

      // settings.Item[0] is settings for track 1
      var tracks = new List<Track>();

      for (var trackIndex = 0; trackIndex < config.product.Tracks.Count; trackIndex++) {
        var trackInfo = config.product.Tracks[trackIndex];
        // XPath positions are 1-based, so Item[trackIndex + 1] belongs to product track
        // trackIndex. A missing Item gives that track a default Track.
        var node = settings.SelectSingleNode(string.Format("/THxxBGMFadeoutSettings/Data/Item[{0}]", trackIndex + 1));
        Track track;

        if (node == null) {
          track = new Track(trackInfo);
        }
        else {
          var timesToRepeat = node.GetSingleNodeValueOf("LoopCount/text()", Effect.DefaultTimesToRepeat, Convert.ToInt32);
          // FadeoutTime and BgmEnd are read as integers in stream format units and converted to
          // TimeSpan. A missing value becomes zero length.
          var fadingLength  = trackInfo.StreamFormat.ToTimeSpan(node.GetSingleNodeValueOf("FadeoutTime/text()", 0, Convert.ToInt32));
          var totalLength   = trackInfo.StreamFormat.ToTimeSpan(node.GetSingleNodeValueOf("BgmEnd/text()", 0, Convert.ToInt32));

          var effect     = new Effect();

          // The fourth argument is BgmEnd minus the fade length. For example, if BgmEnd converts
          // to 30 s and FadeoutTime to 10 s, it receives 20 s.
          effect.SetLength(trackInfo, timesToRepeat, fadingLength, totalLength - fadingLength, TimeSpan.Zero);

          switch (node.GetSingleNodeValueOf("FadeoutPattern/text()", 1, Convert.ToInt32)) {
            // 1: Cubic
            // 2: Linear
            // 3: Exp
            // 4: Lin
            case 2:
              effect.SetFadingCurve(FadingCurveType.Linear, true); break;
            case 3:
              effect.SetFadingCurve(FadingCurveType.Exponential, 10, true); break;
            case 4:
              effect.SetFadingCurve(FadingCurveType.Symmetric, 1, true); break;
            case 1:
            default:
              // Pattern 1, a missing pattern and any unknown number all become Exponential with
              // coefficient 100.
              effect.SetFadingCurve(FadingCurveType.Exponential, 100, true); break;
          }

          // Every imported track is checked.
          track = new Track(trackInfo, effect, true);
        }

        tracks.Add(track);
      }

      // Assigned through the property so a fresh TrackTag is built for every track, since the XML
      // carries no tag data.
      config.Tracks = tracks.AsReadOnly();

      return config;
    }

    public void SaveAsTHxxBGMFadeoutSettings(string file)
    {
      // Only products with a THxxBGM Guid can be written, matching the loader, which rejects a
      // missing or unknown Guid.
      if (product.THxxBGMProductGuid == Guid.Empty)
        throw new InvalidOperationException(string.Format("THxxBMG does not support product '{0}'", product.Title));

      var settings = new XmlDocument();

      settings.AppendChild(settings.CreateXmlDeclaration("1.0", "UTF-8", "no"));

      var rootElementSettings = settings.AppendChild(settings.CreateElement("THxxBGMFadeoutSettings"));

      rootElementSettings.AppendChild(
        settings.CreateElement("GameTitle")
      ).AppendChild(
        settings.CreateTextNode(product.ShortName)
      );

      rootElementSettings.AppendChild(
        settings.CreateElement("Guid")
      ).AppendChild(
        settings.CreateTextNode(product.THxxBGMProductGuid.ToString("B").ToUpperInvariant())
      );

      var dataSettings = rootElementSettings.AppendChild(settings.CreateElement("Data"));

      foreach (var track in tracks) {
        int fadeType;

        switch (track.Effect.FadingCurveType) {
          // THxxBGM:
          // 1: Cubic
          // 2: Linear
          // 3: Exp
          // 4: Lin
          case FadingCurveType.Linear: fadeType = 2; break;
          // Only an exponential curve with coefficient exactly 10 maps to 3. Any other
          // exponential, such as the loader's 100, maps to 1, so both loader curves round-trip.
          // Symmetric maps to 4 whatever its coefficient.
          case FadingCurveType.Exponential: fadeType = track.Effect.FadingCurveCoefficient == 10 ? 3 : 1; break;
          case FadingCurveType.Symmetric: fadeType = 4; break;
          default: fadeType = 1; break;
        }

        var timesToRepeat            = track.TrackInfo.CalculateRepeatedTimes(track.Effect.TotalLength);
        var fadingLengthInFormatUnit = track.TrackInfo.StreamFormat.ToAlignedByteCount(track.Effect.FadingLength);

        // LoopCount is written as at least 1. When the total length yields zero repeats, one is
        // used, which also changes the repeat position subtracted below.
        if (timesToRepeat == 0) {
          timesToRepeat++;
        }

        // BgmEnd is the part of the total length beyond the position where repeat timesToRepeat
        // starts, converted to the format's aligned byte count.
        var totalLengthAdjust          = track.Effect.TotalLength - track.TrackInfo.CalculateRepeatPosition(timesToRepeat);
        var totalLengthAdjustInFormatUnit = track.TrackInfo.StreamFormat.ToAlignedByteCount(totalLengthAdjust);

        var item = dataSettings.AppendChild(settings.CreateElement("Item"));

        item.AppendChild(
          settings.CreateElement("LoopCount")
        ).AppendChild(
          settings.CreateTextNode(XmlConvert.ToString(timesToRepeat))
        );

        item.AppendChild(
          settings.CreateElement("FadeoutPattern")
        ).AppendChild(
          settings.CreateTextNode(XmlConvert.ToString(fadeType))
        );

        // The start offset is always written as 0.
        item.AppendChild(
          settings.CreateElement("BgmBegin")
        ).AppendChild(
          settings.CreateTextNode("0")
        );

        item.AppendChild(
          settings.CreateElement("BgmEnd")
        ).AppendChild(
          settings.CreateTextNode(XmlConvert.ToString(totalLengthAdjustInFormatUnit))
        );

        item.AppendChild(
          settings.CreateElement("FadeoutTime")
        ).AppendChild(
          settings.CreateTextNode(XmlConvert.ToString(fadingLengthInFormatUnit))
        );
      }

      using (var outputStream = File.Create(file)) {
        var writerSettings = new XmlWriterSettings();
        // UTF-8 without a byte order mark, indented with tabs and the platform line ending.
        writerSettings.Encoding = new System.Text.UTF8Encoding(false);
        writerSettings.Indent = true;
        writerSettings.IndentChars = "\t";
        writerSettings.NewLineChars = Environment.NewLine;

        var writer = XmlWriter.Create(outputStream, writerSettings);

        settings.WriteTo(writer);

        // Flush pushes the writer's buffered output into the stream before the using block closes
        // it.
        writer.Flush();
      }
    }
  }
}
