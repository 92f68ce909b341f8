/*
 * Describes one track of a BGM file by its byte offset, intro length and loop length in the
 * default PCM format, and converts between playback time and completed loops. ToString(format,
 * info) expands $-tokens from the track and its ProductInfo, applying TitleUnification to the
 * title and product name and taking zero padding from TrackFormatInfo. When Product is null,
 * product tokens become empty, $tracks becomes 0 and the date tokens come from DateTime.MinValue.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Selraren.Formats.Thbgm {
  /// <summary>BGM ファイル中の1曲 (位置と長さはバイト単位)</summary>
  public class TrackInfo {
    /// <summary>
    /// Group 1 holds the token name without the dollar sign; an unlisted name such as $foo is left
    /// in the text as written.
    /// </summary>
    static readonly Regex Token = new Regex(@"\$(pshortest|pshort1|pshort2|trackno|tracks|creator|product|prefix|title|ryear|rmonth|rday)");

    public ProductInfo Product { get; internal set; }
    public int TrackNumber { get; private set; }
    public string Title { get; private set; }

    public PcmFormat StreamFormat {
      get { return PcmFormat.Default; }
    }

    internal long Offset { get; private set; }
    internal long IntroLength { get; private set; }
    internal long LoopLength { get; private set; }

    internal TrackInfo(int trackNumber, long offset, long introLength, long loopLength, string title)
    {
      TrackNumber = trackNumber;
      Offset = offset;
      IntroLength = introLength;
      LoopLength = loopLength;
      Title = title;
    }

    /// <summary>時間 totalLength までに最後まで演奏されたループの回数</summary>
    public int CalculateRepeatedTimes(TimeSpan totalLength)
    {
      // Example: with IntroLength 1000, LoopLength 4000 and 9500 aligned bytes, (9500 - 1000) /
      // 4000 = 2 full loops, and the unfinished third loop is not counted.
      var bytes = StreamFormat.ToAlignedByteCount(totalLength);

      // A non-positive loop length would divide by zero or give a negative count, so it yields 0,
      // the same as a time still inside the intro.
      if (bytes <= IntroLength || LoopLength <= 0)
        return 0;

      // The long quotient is clamped before the cast so that a very long time cannot wrap to a
      // negative int.
      return (int)Math.Min(int.MaxValue, (bytes - IntroLength) / LoopLength);
    }

    /// <summary>イントロと repeatedTimes 回のループが終わる位置</summary>
    public TimeSpan CalculateRepeatPosition(int repeatedTimes)
    {
      // A negative count is treated as 0, giving the end of the intro; the int count times the
      // long LoopLength is computed as a long.
      return StreamFormat.ToTimeSpan(IntroLength + Math.Max(0, repeatedTimes) * LoopLength);
    }

    /// <summary>
    /// format 中の $title $trackno $tracks $creator $product $pshort1 $pshort2 $pshortest $prefix $ryear $rmonth $rday を置き換える。
    /// $pshort1 = 短い製品名 (東方永夜抄)、$pshort2 = その先頭の「東方」を除いたもの (永夜抄)、
    /// $pshortest = $pshort2 の最初の1文字 (永、THxxBGM のファイル名の略号)。
    /// </summary>
    public string ToString(string format, TrackFormatInfo formatInfo)
    {
      // A null format gives the raw title without any unification.
      if (format == null)
        return Title;

      // A null formatInfo means the default settings: no padding and TitleUnificationOptions.None.
      formatInfo = formatInfo ?? new TrackFormatInfo();

      var options = formatInfo.TitleUnificationOptions;
      var tracks = Product == null ? 0 : Product.Tracks.Count;
      var shortName = Product == null ? string.Empty : Product.ShortName ?? string.Empty;
      // Example: 東方永夜抄 becomes 永夜抄; a name without that ordinal prefix is used unchanged for
      // $pshort2.
      var shortName2 = shortName.StartsWith("東方", StringComparison.Ordinal) ? shortName.Substring(2) : shortName;
      var releaseDate = Product == null ? DateTime.MinValue : Product.ReleaseDate;

      return Token.Replace(format, m => {
        switch (m.Groups[1].Value) {
          case "title": return TitleUnification.Apply(Title, options);
          case "trackno":
            // With padding, the width is the digit count of the track total: track 3 of 12 uses D2
            // and prints 03; with no product the total is 0, giving D1.
            return TrackNumber.ToString(
              formatInfo.ZeroPadding ? "D" + tracks.ToString(CultureInfo.InvariantCulture).Length : "D",
              CultureInfo.InvariantCulture);
          case "tracks": return tracks.ToString(CultureInfo.InvariantCulture);
          case "creator": return Product == null ? string.Empty : Product.Creator;
          case "product": return Product == null ? string.Empty : TitleUnification.Apply(Product.Title, options);
          case "pshort1": return shortName;
          case "pshort2": return shortName2;
          // GetNextTextElement keeps a surrogate pair or combining sequence whole instead of
          // cutting it to a single char.
          case "pshortest": return shortName2.Length == 0 ? string.Empty : StringInfo.GetNextTextElement(shortName2);
          case "prefix": return Product == null ? string.Empty : Product.Prefix;
          case "ryear": return releaseDate.ToString("yyyy", CultureInfo.InvariantCulture);
          case "rmonth": return releaseDate.ToString("MM", CultureInfo.InvariantCulture);
          // Only rday can reach here, since the regex matches no other name.
          default: return releaseDate.ToString("dd", CultureInfo.InvariantCulture);
        }
      });
    }
  }
}
