using System;
using System.Linq;
using System.ComponentModel;

using Selraren.IO;

using TagLib;

using Selraren.Formats.Thbgm;

using static Selraren.Applications.ThbgmExtractor.Config;

namespace Selraren.Applications.ThbgmExtractor {
  public partial class TrackTag : Tag, INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    public TrackInfo TrackInfo {
      get; private set;
    }

    /// <summary>
    /// Set by every raised change notification and cleared only by ClearDirty; Reset writes fields
    /// directly and leaves it untouched.
    /// </summary>
    public bool IsDirty {
      get; private set;
    }

    /// <summary>
    /// Supplies the format info that FormattedOutputFileName passes to TrackInfo.ToString; Clone
    /// gives the copy its own provider.
    /// </summary>
    private ITrackFormatProvider trackFormatProvider;

    public override TagTypes TagTypes {
      get { return TagTypes.AllTags; } // all tags
    }

    /// <summary>
    /// Holds a naming pattern rather than a finished file name; FormattedOutputFileName turns it
    /// into one.
    /// </summary>
    private string outputFileName;

    public string OutputFileName {
      get { return outputFileName; }
      set {
        if (outputFileName == value)
          return;

        outputFileName = value;
        OnPropertyChanged(new PropertyChangedEventArgs("OutputFileName"));
      }
    }

    /// <summary>
    /// A null or empty pattern falls back to the track title; otherwise TrackInfo formats itself
    /// with the pattern. Either result then has characters that are invalid in file names replaced
    /// by blanks.
    /// </summary>
    public string FormattedOutputFileName {
      get {
        return PathUtils.ReplaceInvalidFileNameCharsWithBlanks(
          String.IsNullOrEmpty(outputFileName)
            ? TrackInfo.Title
            : TrackInfo.ToString(outputFileName, trackFormatProvider.FormatProvider)
        );
      }
    }

    private string title;

    public override string Title {
      get { return title; }
      set {
        if (title == value)
          return;

        title = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Title"));
      }
    }

    private string album;

    public override string Album {
      get { return album; }
      set {
        if (album == value)
          return;

        album = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Album"));
      }
    }

    private string[] performers;

    public override string[] Performers {
      get { return performers; }
      set {
        // Compared by content, so assigning a new array with the same elements raises no event and
        // does not mark the tag dirty.
        if (SequenceEqual(performers, value))
          return;

        performers = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Performers"));
      }
    }

    private string[] albumArtists;

    public override string[] AlbumArtists {
      get { return albumArtists; }
      set {
        if (SequenceEqual(albumArtists, value))
          return;

        albumArtists = value;
        OnPropertyChanged(new PropertyChangedEventArgs("AlbumArtists"));
      }
    }

    private string[] composers;

    public override string[] Composers {
      get { return composers; }
      set {
        if (SequenceEqual(composers, value))
          return;

        composers = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Composers"));
      }
    }

    private string[] genres;

    public override string[] Genres {
      get { return genres; }
      set {
        if (SequenceEqual(genres, value))
          return;

        genres = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Genres"));
      }
    }

    private string comment;

    public override string Comment {
      get { return comment; }
      set {
        if (comment == value)
          return;

        comment = value;
        OnPropertyChanged(new PropertyChangedEventArgs("Comment"));
      }
    }

    /// <summary>
    /// Derived from the product's release date; this setter and the three below throw
    /// NotSupportedException.
    /// </summary>
    public override uint Year {
      get { return (uint)TrackInfo.Product.ReleaseDate.Year; }
      set { throw new NotSupportedException(); }
    }

    public override uint Track {
      get { return (uint)TrackInfo.TrackNumber; }
      set { throw new NotSupportedException(); }
    }

    public override uint TrackCount {
      get { return (uint)TrackInfo.Product.Tracks.Count; }
      set { throw new NotSupportedException(); }
    }

    public override string Copyright {
      // Example: a release year of 2010 and a creator named Creator give "2010 Creator".
      get { return string.Format("{0} {1}", TrackInfo.Product.ReleaseDate.Year, TrackInfo.Product.Creator); }
      set { throw new NotSupportedException(); }
    }

    public TrackTag(TrackInfo trackInfo, ITrackFormatProvider trackFormatProvider)
    {
      if (trackInfo == null)
        throw new ArgumentNullException("trackInfo");
      if (trackFormatProvider == null)
        throw new ArgumentNullException("trackFormatProvider");

      // TrackInfo must be assigned before Reset, which reads its title and product.
      TrackInfo = trackInfo;
      this.trackFormatProvider = trackFormatProvider;

      Reset();
    }

    public virtual TrackTag Clone(ITrackFormatProvider trackFormatProvider)
    {
      // MemberwiseClone shares the array fields and the event delegate with the original, so both
      // are replaced below.
      TrackTag cloned = (TrackTag)MemberwiseClone();

      // Cleared so the copy does not notify the original's subscribers, such as a list view row.
      cloned.PropertyChanged = null;
      cloned.trackFormatProvider = trackFormatProvider;
      // Copied so that editing elements in place on one tag does not show in the other.
      cloned.performers = (string[])this.performers.Clone();
      cloned.albumArtists = (string[])this.albumArtists.Clone();
      cloned.composers = (string[])this.composers.Clone();
      cloned.genres = (string[])this.genres.Clone();

      return cloned;
    }

    public override void Clear()
    {
    }

    /// <summary>
    /// Restores defaults from TrackInfo by writing the fields directly, so no PropertyChanged is
    /// raised, bound views are not notified and IsDirty keeps its value.
    /// </summary>
    public void Reset()
    {
      outputFileName = TrackFormatInfoDefaults.DefaultOutputFileName;
      title = TrackInfo.Title;
      album = TrackInfo.Product.Title;
      // Performers, album artists and composers all default to the product's creator, while genres
      // default to an empty array.
      performers = new string[] { TrackInfo.Product.Creator };
      albumArtists = new string[] { TrackInfo.Product.Creator };
      composers = new string[] { TrackInfo.Product.Creator };
      comment = string.Empty;
      genres = EmptyArray<string>.Instance;
    }

    public void ClearDirty()
    {
      this.IsDirty = false;
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      // Marked before the handlers run, so they already see the tag as dirty.
      IsDirty = true;

      // Read into a local so that a handler removed between the check and the call cannot leave a
      // null delegate to invoke.
      var handlers = PropertyChanged;

      if (handlers != null)
        handlers(this, e);
    }

    /// <summary>
    /// Joins with a bare ';', and null or empty input gives an empty string. Example: {"A","B"}
    /// gives "A;B".
    /// </summary>
    internal static string GetIniFormatJoined(string[] values)
    {
      if (values == null || values.Length == 0)
        return string.Empty;
      return string.Join(";", values);
    }

    /// <summary>
    /// Null gives an empty array, while an empty string splits into a single empty element.
    /// </summary>
    internal static string[] GetIniFormatSplitted(string values)
    {
      if (values == null)
        return EmptyArray<string>.Instance;
      return values.Split(new char[]{';'});
    }

    /// <summary>
    /// Joins with "; ", the separator GetSplitted expects; the list view edits multi-value fields
    /// in this form.
    /// </summary>
    internal static string GetJoined(string[] values)
    {
      if (values == null || values.Length == 0)
        return string.Empty;
      return string.Join("; ", values);
    }

    /// <summary>
    /// Splits only on "; " and keeps empty entries, so "A; B" gives {"A","B"} while "A;B" stays one
    /// value.
    /// </summary>
    internal static string[] GetSplitted(string values)
    {
      if (values == null)
        return EmptyArray<string>.Instance;
      return values.Split(new string[] {"; "}, StringSplitOptions.None);
    }

    /// <summary>
    /// Two nulls count as equal and a single null as different, because Enumerable.SequenceEqual
    /// throws on null.
    /// </summary>
    private static bool SequenceEqual(string[] a, string[] b)
    {
      if (a == null && b == null)
        return true;
      if (a == null || b == null)
        return false;

      return a.SequenceEqual(b);
    }
  }
}
