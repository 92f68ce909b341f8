using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selraren.Windows.Forms.ThbgmPlayer;
using Selraren.Formats.Playlists;
using Selraren.Formats.Thbgm;

namespace Selraren.Applications.ThbgmExtractor {
  public static class TrackPlaylist {
    public static void Save(string pathPlaylist,
                            IDictionary<Track, string> trackAndPaths,
                            PlaylistFormat format)
    {
      var playlistBaseDirectory = Path.GetDirectoryName(pathPlaylist);
      // First throws InvalidOperationException on an empty dictionary, so at least one track is
      // required.
      var product = trackAndPaths.Keys.First().TrackInfo.Product;
      // Select is deferred, so entries are built when the sequence is enumerated.
      var entries = trackAndPaths.Select(pair => {
                                           Uri entryUrl;

                                           // Appending the separator to both sides stops a folder
                                           // like "/out/music2" from counting as inside
                                           // "/out/music".
                                           if ((Path.GetDirectoryName(pair.Value) + Path.DirectorySeparatorChar).StartsWith(playlistBaseDirectory + Path.DirectorySeparatorChar)) {
                                             // Replace drops the base directory from the path:
                                             // "/out/pl/01.wav" with base "/out/pl" becomes
                                             // "/01.wav" and then "./01.wav".
                                             entryUrl = new Uri("." + pair.Value.Replace(playlistBaseDirectory, string.Empty), 
                                                                UriKind.Relative);
                                           }
                                           else {
                                             // Paths outside the playlist folder are written as
                                             // absolute file URIs.
                                             entryUrl = new Uri(string.Format("file://{0}", pair.Value));
                                           }

                                           var entry = new PlaylistEntry(entryUrl);
                                           var track = pair.Key;

                                           entry.Title = track.TrackInfo.Title;
                                           entry.TrackNumber = track.TrackInfo.TrackNumber;
                                           entry.AlbumTitle = track.TrackInfo.Product.Title;
                                           // Entry duration is the effect's total length, the same
                                           // value used to size the output file.
                                           entry.Duration = track.Effect.TotalLength;

                                           return entry;
                                         });

      // Creation time is the moment of saving, and the generator is the application's version
      // string.
      var playlist = new Selraren.Formats.Playlists.Playlist(entries) {
        Creator = product.Creator,
        CreationDate = DateTimeOffset.Now,
        Generator = ThbgmExtractor.VersionString,
        Title = product.Title,
      };

      playlist.Save(pathPlaylist, format);
    }
  }
}
