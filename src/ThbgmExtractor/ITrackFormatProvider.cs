/*
 * Declares a source of the track format info used when rendering output file names.
 */
using Selraren.Formats.Thbgm;

namespace Selraren.Applications.ThbgmExtractor {
  public interface ITrackFormatProvider {
    TrackFormatInfo FormatProvider {
      get;
    }
  }
}
