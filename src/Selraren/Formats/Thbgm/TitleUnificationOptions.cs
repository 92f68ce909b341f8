using System;

namespace Selraren.Formats.Thbgm {
  /// <summary>曲名の表記を統一する方法</summary>
  [Flags]
  public enum TitleUnificationOptions {
    None = 0,
    /// <summary>全角チルダ (U+FF5E) を波ダッシュ (U+301C) にする</summary>
    WaveDash = 0x01,
    /// <summary>波ダッシュ (U+301C) を全角チルダ (U+FF5E) にする</summary>
    FullwidthTilde = 0x02,
    WaveDashMask = WaveDash | FullwidthTilde,
    /// <summary>和字間隔 (U+3000) を半角空白2つにする</summary>
    TwoSpaces = 0x04,
    /// <summary>半角空白2つを和字間隔 (U+3000) にする</summary>
    Ideographic = 0x08,
    WhiteSpaceMask = TwoSpaces | Ideographic,
    /// <summary>半角カタカナを全角にする</summary>
    Katakana = 0x10,
    /// <summary>全角英数記号を半角にする (全角チルダは WaveDashMask に任せる)</summary>
    DoubleByte = 0x20,
    /// <summary>カタカナの後のダッシュ・ハイフンを長音符 (ー) にする</summary>
    ReplaceKatakanaChoonpuWithEntity = 0x40,

    [Obsolete("use WaveDash")] UseWaveDash = WaveDash,
    [Obsolete("use FullwidthTilde")] UseFullWidthTilde = FullwidthTilde,
    [Obsolete("use TwoSpaces")] UseTwoSpaces = TwoSpaces,
    [Obsolete("use Ideographic")] UseIdeographicSpace = Ideographic,
  }
}
