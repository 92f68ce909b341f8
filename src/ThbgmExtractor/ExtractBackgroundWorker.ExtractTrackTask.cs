using System.ComponentModel;

namespace Selraren.Applications.ThbgmExtractor {
  public partial class ExtractBackgroundWorker {
    private partial class ExtractTrackTask {
      /// <summary>
      /// Third stage. Nothing is done when tagging is off or cancellation is pending.
      /// </summary>
      public void SetTag(BackgroundWorker worker)
      {
        if (!Config.EnableTagging || worker.CancellationPending)
          return;

        var encoded = !EncoderConfig.IsNullOrEmpty(Config.EncoderConfig);

        // WAVのRIFF INFOは抽出時に書き込み済み
        if (!encoded && Config.TagFormat != TagFormat.WavRiffInfoWithID3)
          return;

        using (var file = TagLib.File.Create(OutputFile)) {
          // An encoded file gets its own native tag. A plain WAV gets an ID3v2 tag, created if
          // missing, next to its RIFF INFO chunk.
          var tag = encoded ? file.Tag : file.GetTag(TagLib.TagTypes.Id3v2, true);

          Config.TrackTags[Track.TrackInfo].CopyTo(tag, true);
          file.Save();
        }
      }
    }
  }
}
