/*
 * Holds the zero-padding and title-unification settings that TrackInfo.ToString reads, and returns
 * itself as a format provider only when asked for its own type.
 */
using System;

namespace Selraren.Formats.Thbgm {
  /// <summary>TrackInfo.ToString の書式設定</summary>
  public class TrackFormatInfo : IFormatProvider {
    /// <summary>$trackno を曲数の桁数まで 0 で埋める</summary>
    public bool ZeroPadding { get; set; }

    /// <summary>$title, $product に適用する表記の統一</summary>
    public TitleUnificationOptions TitleUnificationOptions { get; set; }

    /// <summary>
    /// A shallow copy is enough here because both properties are value types.
    /// </summary>
    public TrackFormatInfo Clone()
    {
      return (TrackFormatInfo)MemberwiseClone();
    }

    public object GetFormat(Type formatType)
    {
      return formatType == typeof(TrackFormatInfo) ? this : null;
    }
  }
}
