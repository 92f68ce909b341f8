/*
 * Tests IniDocument round trips in a temporary directory owned by a BgmFixture, which Dispose
 * deletes after each test. The first test builds a document in memory with ordinal key comparison,
 * then saves and reloads it. The second parses hand-written text with comments and malformed lines
 * using the default comparer. The third reads a Shift_JIS file through an explicit encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Selraren;
using Selraren.Formats.Ini;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class IniDocumentTests : IDisposable {
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own directory.
    /// </summary>
    readonly BgmFixture dir = new BgmFixture();

    public void Dispose()
    {
      dir.Dispose();
    }

    [Fact]
    public void SaveWritesDefaultSectionFirstAndLoadsBack()
    {
      var path = dir.PathOf("config.ini");
      var doc = new IniDocument(StringComparer.Ordinal);

      // The value contains '=' and ';'. The expected line shows it is written unquoted, and the
      // load shows it is read back whole after the first '='.
      doc["Track1"]["Title"] = "a = b; c";
      // A null value is saved as "Comment=" and loads back as an empty string, not null.
      doc["Track1"]["Comment"] = null;
      doc.DefaultSection["Version"] = "1.6.4";
      // The indexer creates a missing section, and Find returns that same instance. Removing the
      // section afterwards keeps it out of the file.
      Assert.Same(doc["Empty"], doc.Find("Empty"));
      doc.Remove("Empty");
      doc.Save(path);

      // Blank lines are filtered out, so the assertion checks only order and content.
      // Default-section entries come first, with no header, even though they were set after
      // Track1.
      var lines = File.ReadAllLines(path).Where(l => l.Length != 0).ToArray();
      Assert.Equal(new[] {"Version=1.6.4", "[Track1]", "Title=a = b; c", "Comment="}, lines);

      var loaded = IniDocument.Load(path, StringComparer.Ordinal);
      Assert.Equal("1.6.4", loaded.DefaultSection["Version"]);
      Assert.Equal("a = b; c", loaded["Track1"]["Title"]);
      Assert.Equal(string.Empty, loaded["Track1"]["Comment"]);
      // The ordinal comparer makes section lookup case-sensitive, so "track1" misses.
      Assert.Null(loaded.Find("track1"));
      // The default section is listed first and has an empty name.
      Assert.Equal(new[] {true, false}, loaded.Sections.Select(s => s.IsDefaultSection));
      Assert.Equal(new[] {"", "Track1"}, loaded.Select(s => s.Name));
    }

    [Fact]
    public void LoadSkipsCommentsAndGetFallsBackOnMissingKeys()
    {
      var path = dir.PathOf("encoders.conf");
      File.WriteAllText(path, "; comment\n# comment\n  top = 1  \n[flac]\nexecutable = flac\n  ; indented comment\nnot an entry\nflags=ReadOnly, Hidden\ncount=42\n");

      // No comparer is passed, and the lookups of "FLAC" and "Executable" still succeed, so
      // default matching ignores case.
      var doc = IniDocument.Load(path);
      var section = doc.Find("FLAC");

      Assert.Equal("1", doc.DefaultSection["top"]);
      // Only three entries are kept: lines starting with ';' or '#' (even indented) and the line
      // without '=' are skipped. "  top = 1  " is trimmed to "1" in the default section.
      Assert.Equal(3, section.Entries.Count);
      Assert.Equal("flac", section["Executable"]);
      // Get runs the parser on a present value and returns the fallback for a missing key. A
      // parser exception propagates, as the last assertion shows.
      Assert.Equal(42, section.Get("count", 0, int.Parse));
      Assert.Equal(FileAttributes.ReadOnly | FileAttributes.Hidden,
                   section.Get("flags", FileAttributes.Normal, EnumUtils.Parse<FileAttributes>));
      Assert.Null(section["missing"]);
      Assert.Equal(7, section.Get("missing", 7, int.Parse));
      Assert.Equal("d", section.Get("missing", "d"));
      Assert.Null(doc.Find("lame"));
      Assert.Throws<FormatException>(() => section.Get("executable", 0, int.Parse));
    }

    [Fact]
    public void LoadReadsShiftJis()
    {
      var path = dir.PathOf("thplay.ini");
      var sjis = Encoding.GetEncoding("shift_jis");
      // The bytes are written in Shift_JIS with CRLF line ends, and Load is given the same
      // encoding.
      File.WriteAllBytes(path, sjis.GetBytes("[List]\r\n東方紅魔郷=C:\\ゲーム\\東方紅魔郷\\thbgm.dat\r\n"));

      var entry = IniDocument.Load(path, sjis)["List"].Single();

      Assert.Equal("東方紅魔郷", entry.Key);
      Assert.Equal("C:\\ゲーム\\東方紅魔郷\\thbgm.dat", entry.Value);
    }
  }
}
