/*
 * Describes one playlist item with a location fixed at construction and optional metadata; the
 * XSPF writer omits a TrackNumber or Duration that is not positive.
 */
using System;

namespace Selraren.Formats.Playlists {
  public class PlaylistEntry {
    public PlaylistEntry(Uri location)
    {
      this.Location = location;
    }

    // absolute, or relative to the playlist's directory
    public Uri Location {
      get; private set;
    }

    public string Title {
      get; set;
    }

    public int TrackNumber {
      get; set;
    }

    public string AlbumTitle {
      get; set;
    }

    public TimeSpan Duration {
      get; set;
    }
  }
}
