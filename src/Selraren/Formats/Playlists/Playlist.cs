/*
 * Holds playlist metadata and a fixed list of entries, and saves itself through a PlaylistFormat's
 * Formatter delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Selraren.Formats.Playlists {
  public class Playlist {
    public Playlist(IEnumerable<PlaylistEntry> entries)
    {
      // The entries are copied, so later changes to the source sequence do not reach the playlist.
      this.Entries = new List<PlaylistEntry>(entries).AsReadOnly();
    }

    public ReadOnlyCollection<PlaylistEntry> Entries {
      get; private set;
    }

    public string Title {
      get; set;
    }

    public string Creator {
      get; set;
    }

    public DateTimeOffset CreationDate {
      get; set;
    }

    public string Generator {
      get; set;
    }

    // entry locations are written relative to the playlist's directory where possible
    public void Save(string path, PlaylistFormat format)
    {
      var fullPath = Path.GetFullPath(path);
      var baseUri = new Uri(Path.GetDirectoryName(fullPath) + Path.DirectorySeparatorChar);

      using (var stream = File.Create(fullPath)) {
        format.Format(this, stream, baseUri, format.DefaultEncoding);
      }
    }
  }
}
