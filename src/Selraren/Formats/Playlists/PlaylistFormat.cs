/*
 * Describes a playlist file format by name, extension, default encoding and MIME type, and exposes
 * writing and reading as Formatter and Parser delegates. A static array registers the built-in M3U
 * and XSPF formats, and Formats hands out a read-only wrapper over it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selraren.Formats.Playlists {
  public abstract class PlaylistFormat {
    public delegate void Formatter(Playlist playlist, Stream stream, Uri baseUri, Encoding encoding);
    public delegate Playlist Parser(Stream stream, Uri baseUri, Encoding encoding);

    private static readonly PlaylistFormat[] formats = {
      new M3uPlaylistFormat(),
      new XspfPlaylistFormat(),
    };

    public static IEnumerable<PlaylistFormat> Formats {
      get { return Array.AsReadOnly(formats); }
    }

    protected PlaylistFormat()
    {
    }

    public abstract string Name { get; }
    public abstract string DefaultExtension { get; }
    public abstract Encoding DefaultEncoding { get; }
    public abstract MimeType MimeType { get; }

    // null when the format cannot be written
    public abstract Formatter Format { get; }

    // null when the format cannot be read
    public abstract Parser Parse { get; }
  }
}
