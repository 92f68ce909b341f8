/*
 * Holds one section's key/value pairs in a dictionary built with the owning document's comparer,
 * so key matching follows the same case rules as section names. Lookups return null for a missing
 * key, and the Get overloads turn that null into the caller's default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selraren.Formats.Ini {
  public class IniSection : IEnumerable<KeyValuePair<string, string>> {
    private readonly Dictionary<string, string> entries;

    internal IniSection(string name, bool isDefaultSection, StringComparer comparer)
    {
      this.Name = name;
      this.IsDefaultSection = isDefaultSection;
      this.entries = new Dictionary<string, string>(comparer);
    }

    public string Name {
      get; private set;
    }

    // the section of the keys before the first [header]; its Name is empty
    public bool IsDefaultSection {
      get; private set;
    }

    public IReadOnlyDictionary<string, string> Entries {
      get { return entries; }
    }

    // null for a missing key; setting null stores an empty value
    public string this[string key] {
      get {
        string value;

        return entries.TryGetValue(key, out value) ? value : null;
      }
      set { entries[key] = value ?? string.Empty; }
    }

    public string Get(string key, string defaultValue)
    {
      return this[key] ?? defaultValue;
    }

    /// <summary>
    /// The converter runs only for a present key, including one stored with an empty value, and any
    /// exception it throws reaches the caller.
    /// </summary>
    public T Get<T>(string key, T defaultValue, Func<string, T> converter)
    {
      var value = this[key];

      return value == null ? defaultValue : converter(value);
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
      return entries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
