using System;

namespace Selraren {
  public static class EnumUtils {
    // accepts flag combinations written by Enum.ToString() ("A, B")
    public static T Parse<T>(string s) where T : struct
    {
      return (T)Enum.Parse(typeof(T), s);
    }
  }
}
