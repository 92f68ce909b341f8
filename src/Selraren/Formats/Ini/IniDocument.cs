/*
 * Reads and writes INI text as an ordered list of sections, where index 0 always holds the unnamed
 * default section that takes keys before any header. Load walks the file line by line, switching
 * the current section through the creating indexer and storing entries into it, and Save walks the
 * same list back out. One StringComparer, ordinal case-insensitive unless given, decides matches
 * for both section names and each section's keys. Comments and lines without '=' are dropped on
 * load, so Save cannot reproduce them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selraren.Formats.Ini {
  // "key=value" lines under "[section]" headers; lines starting with ';' or '#' are comments
  public class IniDocument : IEnumerable<IniSection> {
    private readonly StringComparer comparer;
    private readonly List<IniSection> sections = new List<IniSection>();

    public IniDocument(StringComparer comparer)
    {
      // The default section is added first and Remove never deletes it, so DefaultSection can rely
      // on it staying at index 0.
      this.comparer = comparer;
      this.sections.Add(new IniSection(string.Empty, true, comparer));
    }

    #region "load/save"
    public static IniDocument Load(string path)
    {
      return Load(path, StringComparer.OrdinalIgnoreCase, Encoding.UTF8);
    }

    public static IniDocument Load(string path, StringComparer comparer)
    {
      return Load(path, comparer, Encoding.UTF8);
    }

    public static IniDocument Load(string path, Encoding encoding)
    {
      return Load(path, StringComparer.OrdinalIgnoreCase, encoding);
    }

    private static IniDocument Load(string path, StringComparer comparer, Encoding encoding)
    {
      var document = new IniDocument(comparer);
      var section = document.DefaultSection;

      foreach (var rawLine in File.ReadAllLines(path, encoding)) {
        var line = rawLine.Trim(' ', '\t');

        if (line.Length == 0 || line[0] == ';' || line[0] == '#')
          continue;

        // A header merges into any section of the same name, so a repeated [a] keeps adding to the
        // first one, and "[]" names the empty string and so resumes the default section.
        if (line[0] == '[' && line[line.Length - 1] == ']') {
          section = document[line.Substring(1, line.Length - 2).Trim(' ', '\t')];
          continue;
        }

        // Split at the first '=', so values may contain '=': "a = b=c" gives key "a" and value
        // "b=c"; a repeated key overwrites the earlier value.
        var separator = line.IndexOf('=');

        if (separator < 0)
          continue; // not an entry

        section[line.Substring(0, separator).Trim(' ', '\t')] = line.Substring(separator + 1).Trim(' ', '\t');
      }

      return document;
    }

    // UTF-8 without BOM, the default section first
    public void Save(string path)
    {
      using (var writer = new StreamWriter(path, false, new UTF8Encoding(false))) {
        foreach (var section in sections) {
          // An empty default section is skipped entirely, but an empty named section still writes
          // its header and the blank line.
          if (section.IsDefaultSection && section.Entries.Count == 0)
            continue;

          if (!section.IsDefaultSection)
            writer.WriteLine("[{0}]", section.Name);

          foreach (var entry in section)
            writer.WriteLine("{0}={1}", entry.Key, entry.Value);

          writer.WriteLine();
        }
      }
    }
    #endregion

    #region "sections"
    public IniSection DefaultSection {
      get { return sections[0]; }
    }

    public IEnumerable<IniSection> Sections {
      get { return sections.AsReadOnly(); }
    }

    // gets or creates the section
    public IniSection this[string sectionName] {
      get {
        var section = Find(sectionName);

        if (section == null) {
          section = new IniSection(sectionName, false, comparer);
          sections.Add(section);
        }

        return section;
      }
    }

    public IniSection Find(string sectionName)
    {
      return sections.Find(section => comparer.Equals(section.Name, sectionName));
    }

    public void Remove(string sectionName)
    {
      sections.RemoveAll(section => !section.IsDefaultSection && comparer.Equals(section.Name, sectionName));
    }

    public IEnumerator<IniSection> GetEnumerator()
    {
      return sections.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion
  }
}
