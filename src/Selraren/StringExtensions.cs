/*
 * Single-character prefix and suffix tests; an empty string gives false instead of indexing out of
 * range.
 */
namespace Selraren {
  // string.StartsWith(char)/EndsWith(char) are missing on .NET Framework
  public static class StringExtensions {
    public static bool StartsWith(this string s, char value)
    {
      return s.Length != 0 && s[0] == value;
    }

    public static bool EndsWith(this string s, char value)
    {
      return s.Length != 0 && s[s.Length - 1] == value;
    }
  }
}
