/*
 * Looks up display texts in the assembly's Texts resources, falls back to the key itself, and
 * fills in any arguments with string.Format.
 */
using System;
using System.Resources;

using Selraren.Formats.Thbgm;

namespace Selraren.Windows.Forms.ThbgmPlayer {
  public static class Texts {
    static readonly ResourceManager resourceManager = new ResourceManager("Selraren.Windows.Forms.ThbgmPlayer.Texts", typeof(Texts).Assembly);

    // returns the name itself when no text is found
    public static string GetText(string name, params object[] args)
    {
      var text = resourceManager.GetString(name) ?? name;

      if (args == null || args.Length == 0)
        return text;

      // a text with no args is returned as it is, so its braces need no escaping.
      return string.Format(text, args);
    }

    public static string GetText(FadingCurveType value)
    {
      // e.g. Linear looks up "FadingCurveType_Linear".
      return GetText("FadingCurveType_" + value.ToString());
    }
  }
}
