/*
 * Acts as both format provider and custom formatter, so passing CurrentInfo to string.Format
 * routes every argument through Format. Numeric arguments with format "f" are scaled by powers of
 * 1000 and get a prefix; anything else falls back to its own culture-aware ToString.
 */
using System;
using System.Globalization;

namespace Selraren.Formats {
  // format "f" writes a number with an SI prefix and 3 significant digits: "512", "12.3 M"
  public class SIPrefixFormat : IFormatProvider, ICustomFormatter {
    private static readonly string[] Prefixes = {"", "k", "M", "G", "T", "P", "E", "Z", "Y"};
    private static readonly SIPrefixFormat currentInfo = new SIPrefixFormat();

    public static SIPrefixFormat CurrentInfo {
      get { return currentInfo; }
    }

    public object GetFormat(Type formatType)
    {
      return formatType == typeof(ICustomFormatter) ? this : null;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      var typeCode = Convert.GetTypeCode(arg);

      // TypeCode.SByte through TypeCode.Decimal are the numeric types; Char, Boolean and null
      // (TypeCode.Empty) are not scaled.
      if (format == "f" && TypeCode.SByte <= typeCode && typeCode <= TypeCode.Decimal)
        return FormatWithPrefix(Convert.ToDouble(arg, CultureInfo.InvariantCulture));

      var formattable = arg as IFormattable;

      if (formattable != null)
        return formattable.ToString(format, CultureInfo.CurrentCulture);

      return arg == null ? string.Empty : arg.ToString();
    }

    private static string FormatWithPrefix(double value)
    {
      var index = 0;

      // Dividing from 999.5 up keeps rounding from showing "1000": 999.6 becomes "1.00 k", and
      // 12345678 becomes 12.345678 with index 2, written "12.3 M".
      while (999.5 <= Math.Abs(value) && index < Prefixes.Length - 1) {
        value /= 1000.0;
        index++;
      }

      if (index == 0)
        return value.ToString("0.##", CultureInfo.CurrentCulture);

      var abs = Math.Abs(value);
      var format = abs < 9.995 ? "F2" : abs < 99.95 ? "F1" : "F0";

      return value.ToString(format, CultureInfo.CurrentCulture) + " " + Prefixes[index];
    }
  }
}
