/*
 * Writes playlists as indented XSPF XML and offers no parser. Every element goes into the XSPF
 * namespace through WriteElement, which drops null values so that optional metadata is simply left
 * out. The writer leaves the caller's stream open, and entry locations are turned into URI
 * references before writing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Selraren.Formats.Playlists {
  // XML Shareable Playlist Format, version 1
  internal sealed class XspfPlaylistFormat : PlaylistFormat {
    private const string Namespace = "http://xspf.org/ns/0/";

    public override string Name {
      get { return "XSPF"; }
    }

    public override string DefaultExtension {
      get { return ".xspf"; }
    }

    public override Encoding DefaultEncoding {
      get { return new UTF8Encoding(false); }
    }

    public override MimeType MimeType {
      get { return MimeType.ApplicationXspfXml; }
    }

    public override Formatter Format {
      get { return FormatImpl; }
    }

    public override Parser Parse {
      get { return null; }
    }

    private static void FormatImpl(Playlist playlist, Stream stream, Uri baseUri, Encoding encoding)
    {
      var settings = new XmlWriterSettings();

      settings.Encoding = encoding;
      settings.Indent = true;
      // Keeps the stream open when the writer is disposed, since the caller that created it closes
      // it.
      settings.CloseOutput = false;

      using (var writer = XmlWriter.Create(stream, settings)) {
        writer.WriteStartDocument();
        writer.WriteStartElement("playlist", Namespace);
        writer.WriteAttributeString("version", "1");

        // XML comments may not contain "--", so each pair becomes "- -", and the added spaces keep
        // the text from touching the comment's delimiters: "a--b" is written as "<!-- a- -b -->".
        if (!string.IsNullOrEmpty(playlist.Generator))
          writer.WriteComment(" " + playlist.Generator.Replace("--", "- -") + " ");

        WriteElement(writer, "title", playlist.Title);
        WriteElement(writer, "creator", playlist.Creator);

        if (playlist.CreationDate != default(DateTimeOffset))
          WriteElement(writer, "date", XmlConvert.ToString(playlist.CreationDate));

        writer.WriteStartElement("trackList");

        foreach (var entry in playlist.Entries) {
          writer.WriteStartElement("track");
          WriteElement(writer, "location", GetLocation(entry.Location, baseUri));
          WriteElement(writer, "title", entry.Title);
          WriteElement(writer, "album", entry.AlbumTitle);

          if (0 < entry.TrackNumber)
            WriteElement(writer, "trackNum", XmlConvert.ToString(entry.TrackNumber));
          // The duration is written in whole milliseconds, truncated: 3 min 5.5 s gives 185500.
          if (TimeSpan.Zero < entry.Duration)
            WriteElement(writer, "duration", XmlConvert.ToString((long)entry.Duration.TotalMilliseconds));

          writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
    }

    private static void WriteElement(XmlWriter writer, string name, string value)
    {
      // An empty string is still written as an empty element; only null is left out.
      if (value != null)
        writer.WriteElementString(name, Namespace, value);
    }

    // a URI: relative ones escaped segment by segment, absolute ones under the base directory made relative
    private static string GetLocation(Uri location, Uri baseUri)
    {
      // Backslashes become '/' and each segment is escaped on its own, keeping the slashes:
      // "Music\My Song.mp3" becomes "Music/My%20Song.mp3".
      if (!location.IsAbsoluteUri)
        return string.Join("/", location.OriginalString.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));

      if (baseUri != null && baseUri.IsBaseOf(location))
        return baseUri.MakeRelativeUri(location).OriginalString;

      return location.AbsoluteUri;
    }
  }
}
