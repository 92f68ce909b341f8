/*
 * Rewrites a song title according to flag options, applying each conversion in a fixed order:
 * halfwidth katakana to fullwidth, dashes after katakana to the long vowel mark, fullwidth ASCII
 * to ASCII, then the tilde and space choices, each picked from its mask.
 */
using System;
using System.Text;

namespace Selraren.Formats.Thbgm {
  /// <summary>TitleUnificationOptions による曲名の表記の統一</summary>
  internal static class TitleUnification {
    const string Dashes = "-－‐‑–—―−─";

    internal static string Apply(string title, TitleUnificationOptions options)
    {
      if (string.IsNullOrEmpty(title))
        return title;

      if ((options & TitleUnificationOptions.Katakana) != 0)
        title = HalfwidthKatakanaToFullwidth(title);

      // Runs after the katakana step so that converted halfwidth katakana count as the preceding
      // letter.
      if ((options & TitleUnificationOptions.ReplaceKatakanaChoonpuWithEntity) != 0)
        title = ReplaceChoonpu(title);

      if ((options & TitleUnificationOptions.DoubleByte) != 0)
        title = FullwidthAsciiToAscii(title);

      switch (options & TitleUnificationOptions.WaveDashMask) {
        case TitleUnificationOptions.WaveDash: title = title.Replace('～', '〜'); break;
        case TitleUnificationOptions.FullwidthTilde: title = title.Replace('〜', '～'); break;
      }

      switch (options & TitleUnificationOptions.WhiteSpaceMask) {
        case TitleUnificationOptions.TwoSpaces: title = title.Replace("　", "  "); break;
        // Pairs of ASCII spaces are replaced left to right, so three spaces give one ideographic
        // space and one ASCII space.
        case TitleUnificationOptions.Ideographic: title = title.Replace("  ", "　"); break;
      }

      return title;
    }

    static bool IsHalfwidthKatakana(char c)
    {
      return '\uFF61' <= c && c <= '\uFF9F';
    }

    // 半角カタカナの連なりだけを NFKC で正規化する (濁点・半濁点も合成される)
    static string HalfwidthKatakanaToFullwidth(string s)
    {
      var sb = new StringBuilder(s.Length);

      for (int i = 0; i < s.Length; ) {
        int j = i;

        while (j < s.Length && IsHalfwidthKatakana(s[j]))
          j++;

        if (j == i) {
          sb.Append(s[i++]);
        }
        else {
          // Normalizing only the halfwidth run composes a voiced mark with its letter, turning
          // "ｶﾞ" into "ガ", while leaving fullwidth ASCII and other text for the other options.
          sb.Append(s.Substring(i, j - i).Normalize(NormalizationForm.FormKC));
          i = j;
        }
      }

      return sb.ToString();
    }

    static string ReplaceChoonpu(string s)
    {
      var chars = s.ToCharArray();

      // Starts at 1 because the first character has no predecessor, and reads the already
      // rewritten array, so "カ--" becomes "カーー".
      for (int i = 1; i < chars.Length; i++) {
        var prev = chars[i - 1];

        if (Dashes.IndexOf(chars[i]) >= 0 && (('\u30A1' <= prev && prev <= '\u30FA') || prev == 'ー'))
          chars[i] = 'ー';
      }

      return new string(chars);
    }

    // 全角の英数記号 (U+FF01-U+FF5D) を ASCII にする。全角チルダ U+FF5E は WaveDashMask の設定に任せる
    static string FullwidthAsciiToAscii(string s)
    {
      var chars = s.ToCharArray();

      for (int i = 0; i < chars.Length; i++) {
        // Subtracting 0xFEE0 maps U+FF21 'Ａ' to U+0041 'A'.
        if ('\uFF01' <= chars[i] && chars[i] <= '\uFF5D')
          chars[i] = (char)(chars[i] - 0xFEE0);
      }

      return new string(chars);
    }
  }
}
