/*
 * Enumerates the stages an extraction run moves through, from not started to finished.
 */
namespace Selraren.Applications.ThbgmExtractor {
  public enum ExtractionStage {
    NotStarted,
    Extracting,
    Encoding,
    Finished,
  }
}
