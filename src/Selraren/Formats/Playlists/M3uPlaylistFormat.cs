/*
 * Writes playlists as extended M3U text and offers no parser. The whole text is built in memory,
 * then encoded once and written to the caller's stream, which stays open; encoding.GetBytes adds
 * no preamble.
 */
using System;
using System.IO;
using System.Text;

namespace Selraren.Formats.Playlists {
  // extended M3U: "#EXTINF:seconds,title" before each location
  internal sealed class M3uPlaylistFormat : PlaylistFormat {
    public override string Name {
      get { return "M3U"; }
    }

    public override string DefaultExtension {
      get { return ".m3u"; }
    }

    public override Encoding DefaultEncoding {
      get { return Encoding.Default; }
    }

    public override MimeType MimeType {
      get { return MimeType.AudioXMpegUrl; }
    }

    public override Formatter Format {
      get { return FormatImpl; }
    }

    public override Parser Parse {
      get { return null; }
    }

    private static void FormatImpl(Playlist playlist, Stream stream, Uri baseUri, Encoding encoding)
    {
      var text = new StringBuilder();

      text.AppendLine("#EXTM3U");

      if (!string.IsNullOrEmpty(playlist.Title))
        text.AppendLine("#PLAYLIST:" + playlist.Title);

      foreach (var entry in playlist.Entries) {
        // Durations are rounded to whole seconds, so 183.6 s is written as 184; a null title
        // leaves nothing after the comma.
        text.AppendFormat("#EXTINF:{0},{1}", (long)Math.Round(entry.Duration.TotalSeconds), entry.Title).AppendLine();
        text.AppendLine(GetLocation(entry.Location, baseUri));
      }

      // no byte order mark: players would not see #EXTM3U
      var bytes = encoding.GetBytes(text.ToString());

      stream.Write(bytes, 0, bytes.Length);
    }

    // a path: relative ones as given, local files under the base directory made relative
    private static string GetLocation(Uri location, Uri baseUri)
    {
      if (!location.IsAbsoluteUri)
        return location.OriginalString;

      // MakeRelativeUri yields an escaped URI path, so it is unescaped and turned into a native
      // path: "Music/My%20Song.mp3" becomes "Music\My Song.mp3" where the separator is a
      // backslash.
      if (baseUri != null && baseUri.IsBaseOf(location))
        return Uri.UnescapeDataString(baseUri.MakeRelativeUri(location).OriginalString).Replace('/', Path.DirectorySeparatorChar);

      return location.IsFile ? location.LocalPath : location.AbsoluteUri;
    }
  }
}
