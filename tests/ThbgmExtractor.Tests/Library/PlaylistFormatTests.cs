/*
 * Saves one sample playlist in a format picked by name from PlaylistFormat.Formats, then checks
 * the written M3U lines or XSPF elements. SaveSample writes three entries: a relative location, an
 * absolute one under the playlist's own directory, and an absolute one elsewhere. This shows how
 * each kind of location is rewritten relative to the playlist file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Selraren.Formats.Playlists;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class PlaylistFormatTests : IDisposable {
    readonly BgmFixture dir = new BgmFixture();

    public void Dispose()
    {
      dir.Dispose();
    }

    // a relative entry, an absolute one under the playlist's directory and one elsewhere
    string SaveSample(string formatName)
    {
      var entries = new[] {
        new PlaylistEntry(new Uri("./01 a.wav", UriKind.Relative)) {
          // 61.6 s is rounded to whole seconds in M3U ("62") and written as milliseconds in XSPF
          // ("61600"). Entries without a Duration get 0 in M3U and no duration element in XSPF.
          Title = "A", TrackNumber = 1, AlbumTitle = "Album", Duration = TimeSpan.FromSeconds(61.6),
        },
        new PlaylistEntry(new Uri(dir.PathOf("sub/b c.wav"))) { Title = "B", TrackNumber = 2 },
        new PlaylistEntry(new Uri("file:///elsewhere/c.wav")) { Title = "C", TrackNumber = 3 },
      };
      var playlist = new Playlist(entries) {
        Title = "Title", Creator = "Creator", Generator = "Generator", CreationDate = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero),
      };
      var format = PlaylistFormat.Formats.Single(f => f.Name == formatName);
      // The playlist sits in the fixture directory, which is the base used for the relative
      // locations.
      var path = dir.PathOf("list" + format.DefaultExtension);

      playlist.Save(path, format);

      return path;
    }

    [Fact]
    public void M3uWritesExtInfAndLocations()
    {
      var lines = File.ReadAllLines(SaveSample("M3U"));

      // The entry under the playlist directory becomes relative, with the platform separator. The
      // outside entry becomes a plain absolute path, and the relative entry is kept as given.
      // Creator, generator and date do not appear.
      Assert.Equal(new[] {
        "#EXTM3U", "#PLAYLIST:Title",
        "#EXTINF:62,A", "./01 a.wav",
        "#EXTINF:0,B", Path.Combine("sub", "b c.wav"),
        "#EXTINF:0,C", "/elsewhere/c.wav",
      }, lines);
    }

    [Fact]
    public void XspfWritesTrackListWithUris()
    {
      var doc = new XmlDocument();
      doc.Load(SaveSample("XSPF"));

      var ns = new XmlNamespaceManager(doc.NameTable);
      ns.AddNamespace("x", "http://xspf.org/ns/0/");
      // Returns the inner text of every node matching an XPath in the XSPF namespace, in document
      // order.
      Func<string, string[]> values = xpath => doc.SelectNodes(xpath, ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray();

      Assert.Equal(new[] {"Title"}, values("/x:playlist/x:title"));
      Assert.Equal(new[] {"Creator"}, values("/x:playlist/x:creator"));
      // Compared as a DateTimeOffset, so the exact textual form of the date is not fixed.
      Assert.Equal(new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero), XmlConvert.ToDateTimeOffset(values("/x:playlist/x:date")[0]));
      // XSPF locations are URI strings: spaces become %20, separators are '/', and the outside
      // file keeps its file scheme.
      Assert.Equal(new[] {"./01%20a.wav", "sub/b%20c.wav", "file:///elsewhere/c.wav"}, values("//x:track/x:location"));
      Assert.Equal(new[] {"A", "B", "C"}, values("//x:track/x:title"));
      Assert.Equal(new[] {"1", "2", "3"}, values("//x:track/x:trackNum"));
      // Only the first entry sets AlbumTitle, so exactly one album element is written.
      Assert.Equal(new[] {"Album"}, values("//x:track/x:album"));
      Assert.Equal(new[] {"61600"}, values("//x:track/x:duration"));
    }
  }
}
