/*
 * Converts between TimeSpan and the time text used by the controls, always in the invariant
 * culture.
 */
using System;
using System.Globalization;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  // time values as shown and edited in the controls: "m:ss.fff", also accepts "h:mm:ss.fff" and seconds
  internal static class TimeText {
    public static string Format(TimeSpan time)
    {
      var sign = (time < TimeSpan.Zero) ? "-" : string.Empty;

      time = time.Duration();

      // hours fold into minutes, e.g. 1 h 2 min 3.5 s gives "62:03.500", and -75.5 s gives
      // "-1:15.500".
      return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}.{3:000}", sign, (long)time.TotalMinutes, time.Seconds, time.Milliseconds);
    }

    public static bool TryParse(string s, out TimeSpan time)
    {
      time = TimeSpan.Zero;

      if (s == null)
        return false;

      s = s.Trim();

      var negative = s.StartsWith("-", StringComparison.Ordinal);

      if (negative)
        s = s.Substring(1);

      var parts = s.Split(':');

      if (3 < parts.Length)
        return false;

      double seconds;

      if (!double.TryParse(parts[parts.Length - 1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds))
        return false;

      // parts before the seconds count as minutes, then hours, e.g. "1:02:03.5" gives 3723.5 s;
      // each part must be plain digits with no spaces or signs inside, so only the single leading
      // "-" can make the value negative.
      for (int i = parts.Length - 2, unit = 60; 0 <= i; i--, unit *= 60) {
        int value;

        if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out value))
          return false;

        seconds += (double)value * unit;
      }

      // values beyond TimeSpan's range are rejected before the tick conversion.
      if (TimeSpan.MaxValue.TotalSeconds <= seconds)
        return false;

      time = TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));

      if (negative)
        time = time.Negate();

      return true;
    }
  }
}
