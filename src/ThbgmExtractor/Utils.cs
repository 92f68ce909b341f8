/*
 * Parses TimeSpan text with a fallback. Parse returns the default when the text is null or cannot
 * be read, and ParsePositive also turns a negative result into zero. For example, "-00:00:05"
 * gives TimeSpan.Zero, not the default.
 */
using System;

using Selraren;

namespace Selraren.Applications.ThbgmExtractor {
  public static class TimeSpanUtils {
    public static TimeSpan Parse(string ts, TimeSpan defaultValue)
    {
      TimeSpan t;

      if (TimeSpan.TryParse(ts, out t))
        return t;
      else
        return defaultValue;
    }

    public static TimeSpan ParsePositive(string ts, TimeSpan defaultValue)
    {
      var t = Parse(ts, defaultValue);

      if (TimeSpan.Zero <= t)
        return t;
      else
        return TimeSpan.Zero;
    }
  }
}
