/*
 * Reads the first XPath match's Value, or its InnerText when Value is null; the generic overload
 * converts that text or returns a default.
 */
using System;
using System.Xml;

namespace Selraren.Xml {
  public static class XmlNodeExtensions {
    // null when no node matches
    public static string GetSingleNodeValueOf(this XmlNode node, string xpath)
    {
      var found = node.SelectSingleNode(xpath);

      if (found == null)
        return null;

      return found.Value ?? found.InnerText;
    }

    public static T GetSingleNodeValueOf<T>(this XmlNode node, string xpath, T defaultValue, Func<string, T> converter)
    {
      var value = GetSingleNodeValueOf(node, xpath);

      // Only a missing node yields the default; empty text still goes to the converter.
      return value == null ? defaultValue : converter(value);
    }
  }
}
