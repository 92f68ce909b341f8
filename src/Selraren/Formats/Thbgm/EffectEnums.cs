/*
 * Three enums used by the Thbgm types: fade curve shapes evaluated by Effect.Gain, the basis for
 * setting effect lengths together, and stream parts.
 */
namespace Selraren.Formats.Thbgm {
  /// <summary>フェードアウトの曲線 (各係数の意味は Effect.Gain を参照)</summary>
  public enum FadingCurveType {
    Linear,
    Exponential,
    Symmetric,
    Asymmetric,
  }

  /// <summary>エフェクトの長さを一括設定するときの基準</summary>
  public enum EffectLengthBasis {
    Length,
    TotalLength,
    TimesToRepeat,
  }

  /// <summary>EffectAppliedBgmStream が次に読む部分</summary>
  public enum EffectAppliedBgmStreamPart {
    EndOfStream,
    Intro,
    Loop,
    FadeOut,
    TrailingSilence,
  }
}
