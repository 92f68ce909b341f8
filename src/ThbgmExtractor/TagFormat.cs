/*
 * Enumerates the tag layouts for WAV output, with or without ID3.
 */
namespace Selraren.Applications.ThbgmExtractor {
  public enum TagFormat {
    WavRiffInfoOnly,
    WavRiffInfoWithID3,
  }
}
