/*
 * Loads a game's BGM track list from a title file or from the assembly, matches a product against
 * a BGM file on disk, and writes the list back. Text is decoded as strict UTF-8 and falls back to
 * shift_jis. Parse then runs a small line-by-line state machine: the first '@' line fills Prefix
 * and Title, the second the BGM file name, and every later non-comment line is a track. Save emits
 * the same layout, with the extra fields as '#key: value' comments that Parse reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Selraren.Formats.Thbgm {
  /// <summary>
  /// 作品 (ゲーム) とその BGM ファイルの曲目。タイトルファイル (titles_*.txt) は thplay の形式:
  /// '#' で始まる行はコメント、"@接頭辞,作品名"、"@BGMファイル名"、続いて1曲1行の "位置,イントロ長,ループ長,曲名"
  /// (数は16進のバイト数)。thplay にない項目は "#shortname: " などのコメント行として書く。
  /// </summary>
  public class ProductInfo {
    const string ShortNameKey = "shortname";
    const string CreatorKey = "creator";
    const string ReleaseDateKey = "releasedate";
    const string GuidKey = "thxxbgmguid";
    const string ReleaseDateFormat = "yyyy-MM-dd";
    const string EmbeddedResourceName = "Selraren.Formats.Thbgm.titles_th08.txt";

    /// <summary>
    /// Built once by the static initializer from the assembly resource; it holds a single product
    /// marked IsEmbedded.
    /// </summary>
    static readonly ReadOnlyCollection<ProductInfo> embeddedProducts = LoadEmbeddedProducts();

    public string Title { get; private set; }
    public string ShortName { get; private set; }
    public string Prefix { get; private set; }
    public string Creator { get; private set; }
    public DateTime ReleaseDate { get; private set; }
    public Guid THxxBGMProductGuid { get; private set; }
    public bool IsEmbedded { get; private set; }
    public ReadOnlyCollection<TrackInfo> Tracks { get; private set; }

    /// <summary>見つかった BGM ファイルのフルパス (FindMatchedProduct が設定する)</summary>
    public string InstalledBgmSourcePath { get; set; }

    /// <summary>既定の BGM ファイル (ファイル名のみ)</summary>
    public string DefaultBgmSourcePath { get; private set; }

    public string InstalledOrDefaultBgmSourcePath {
      get { return string.IsNullOrEmpty(InstalledBgmSourcePath) ? DefaultBgmSourcePath : InstalledBgmSourcePath; }
    }

    /// <summary>アセンブリに埋め込まれた作品 (呼び出し側は lock して使う)</summary>
    public static ReadOnlyCollection<ProductInfo> EmbeddedProducts {
      get { return embeddedProducts; }
    }

    ProductInfo()
    {
    }

    public string GetUnifiedTitle(TitleUnificationOptions options)
    {
      return TitleUnification.Apply(Title, options);
    }

    #region "find"
    public static IEnumerable<string> SearchProductInfoFiles(string directory, SearchOption option)
    {
      return Directory.GetFiles(directory, "titles_*.txt", option);
    }

    /// <summary>ファイル名が一致し、全曲がファイルに収まる最初の作品。見つかればその InstalledBgmSourcePath を設定する</summary>
    public static ProductInfo FindMatchedProduct(string path, IEnumerable<ProductInfo> products)
    {
      if (string.IsNullOrEmpty(path) || products == null || !File.Exists(path))
        return null;

      var file = new FileInfo(path);

      foreach (var product in products) {
        // Matching is by the file's name only, ignoring case and directory, and the first product
        // that fits wins.
        if (!string.Equals(product.DefaultBgmSourcePath, file.Name, StringComparison.OrdinalIgnoreCase))
          continue;
        // A product is rejected if any track would end past the file: a track at offset 0x10 with
        // intro 0x20 and loop 0x30 needs at least 0x70 bytes.
        if (product.Tracks.Any(t => file.Length < t.Offset + t.IntroLength + t.LoopLength))
          continue;

        // This sets the path on the passed product itself, so an embedded product keeps it for
        // every later user.
        product.InstalledBgmSourcePath = file.FullName;

        return product;
      }

      return null;
    }
    #endregion

    #region "load/save"
    static ReadOnlyCollection<ProductInfo> LoadEmbeddedProducts()
    {
      using (var stream = typeof(ProductInfo).Assembly.GetManifestResourceStream(EmbeddedResourceName)) {
        var product = Parse(ReadAllText(stream));

        product.IsEmbedded = true;

        return Array.AsReadOnly(new[] {product});
      }
    }

    public static ProductInfo LoadFrom(string file)
    {
      using (var stream = File.OpenRead(file)) {
        return Parse(ReadAllText(stream));
      }
    }

    // UTF-8 として読み、正しくなければ shift_jis (thplay のファイル) として読む
    static string ReadAllText(Stream stream)
    {
      byte[] bytes;

      using (var memory = new MemoryStream()) {
        stream.CopyTo(memory);
        bytes = memory.ToArray();
      }

      try {
        // The decoder is created with throwOnInvalidBytes, so invalid sequences throw and trigger
        // the fallback; GetString keeps a leading byte order mark, which TrimStart removes.
        return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
      }
      catch (DecoderFallbackException) {
        return Encoding.GetEncoding("shift_jis").GetString(bytes);
      }
    }

    static ProductInfo Parse(string text)
    {
      var product = new ProductInfo() {
        Creator = string.Empty,
        ReleaseDate = DateTime.MinValue,
        THxxBGMProductGuid = Guid.Empty,
      };
      var tracks = new List<TrackInfo>();
      var lineNumber = 0;

      foreach (var rawLine in text.Split('\n')) {
        var line = rawLine.TrimEnd('\r');

        lineNumber++;

        if (line.Trim().Length == 0)
          continue;

        try {
          // A '#' line anywhere, even among tracks, is read as a possible extra field. Once the
          // file name is set, every other line is a track, even one starting with '@', numbered by
          // its 1-based position among tracks.
          if (line[0] == '#')
            ParseExtraField(product, line.Substring(1));
          else if (line[0] == '@' && product.Prefix == null)
            ParseHeader(product, line.Substring(1));
          else if (line[0] == '@' && product.DefaultBgmSourcePath == null)
            product.DefaultBgmSourcePath = line.Substring(1).Trim();
          else if (product.DefaultBgmSourcePath != null)
            tracks.Add(ParseTrack(tracks.Count + 1, line));
          else
            throw new FormatException("a track before the @ lines");
        }
        catch (Exception ex) when (ex is FormatException || ex is OverflowException) {
          throw new InvalidDataException(string.Format("line {0}: {1}", lineNumber, ex.Message), ex);
        }
      }

      if (product.DefaultBgmSourcePath == null || product.DefaultBgmSourcePath.Length == 0 || tracks.Count == 0)
        throw new InvalidDataException("not a title file: @PREFIX,TITLE, @BGM FILE and tracks are needed");

      // ShortName falls back to Title only when no shortname field was read; an empty field leaves
      // it empty.
      product.ShortName = product.ShortName ?? product.Title;
      product.Tracks = tracks.AsReadOnly();

      foreach (var track in tracks) {
        track.Product = product;
      }

      return product;
    }

    static void ParseHeader(ProductInfo product, string line)
    {
      var comma = line.IndexOf(',');

      // A comma at index 0 would leave an empty prefix, so it is rejected like a missing comma;
      // the title takes everything after the first comma.
      if (comma <= 0)
        throw new FormatException("@PREFIX,TITLE expected");

      product.Prefix = line.Substring(0, comma).Trim();
      product.Title = line.Substring(comma + 1).Trim();
    }

    // "#key: value" のうち知っているものだけを読む。それ以外はただのコメント
    static void ParseExtraField(ProductInfo product, string comment)
    {
      var colon = comment.IndexOf(':');

      if (colon < 0)
        return;

      // Keys are lowercased invariantly, so "#ShortName: X" matches too.
      var key = comment.Substring(0, colon).Trim().ToLowerInvariant();
      var value = comment.Substring(colon + 1).Trim();

      switch (key) {
        case ShortNameKey:
          product.ShortName = value;
          break;
        case CreatorKey:
          product.Creator = value;
          break;
        case ReleaseDateKey:
          // An empty value maps back to DateTime.MinValue, matching what Save writes for an unset
          // date.
          product.ReleaseDate = value.Length == 0 ? DateTime.MinValue : DateTime.ParseExact(value, ReleaseDateFormat, CultureInfo.InvariantCulture);
          break;
        case GuidKey:
          product.THxxBGMProductGuid = value.Length == 0 ? Guid.Empty : Guid.Parse(value);
          break;
      }
    }

    static TrackInfo ParseTrack(int trackNumber, string line)
    {
      // At most four fields are split off, so a title may itself contain commas: "10,20,30,A, B"
      // gives the title "A, B".
      var fields = line.Split(new[] {','}, 4);

      if (fields.Length < 4)
        throw new FormatException("OFFSET,INTRO,LOOP,TITLE expected");

      // The numbers are hexadecimal byte counts; with AllowHexSpecifier "FFFFFFFFFFFFFFFF" parses
      // as -1, which the next check rejects, and more than 16 digits overflow.
      var numbers = fields.Take(3).Select(f => long.Parse(f.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)).ToArray();

      if (numbers.Any(n => n < 0))
        throw new FormatException("negative number");

      return new TrackInfo(trackNumber, numbers[0], numbers[1], numbers[2], fields[3].Trim());
    }

    public void Save(string path)
    {
      var sb = new StringBuilder();

      sb.Append("# title file (thplay format)\r\n");
      sb.AppendFormat("#{0}: {1}\r\n", ShortNameKey, ShortName);
      sb.AppendFormat("#{0}: {1}\r\n", CreatorKey, Creator);
      // An unset date and GUID are written as empty values, which Parse maps back to MinValue and
      // Guid.Empty; a GUID is written in braces and in upper case.
      sb.AppendFormat("#{0}: {1}\r\n", ReleaseDateKey,
                      ReleaseDate == DateTime.MinValue ? string.Empty : ReleaseDate.ToString(ReleaseDateFormat, CultureInfo.InvariantCulture));
      sb.AppendFormat("#{0}: {1}\r\n", GuidKey,
                      THxxBGMProductGuid == Guid.Empty ? string.Empty : THxxBGMProductGuid.ToString("B").ToUpperInvariant());
      sb.AppendFormat("@{0},{1}\r\n", Prefix, Title);
      sb.AppendFormat("@{0}\r\n", DefaultBgmSourcePath);

      foreach (var track in Tracks) {
        // Offsets and lengths use eight upper-case hex digits, so 4096 is written 00001000.
        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X8},{1:X8},{2:X8},{3}\r\n", track.Offset, track.IntroLength, track.LoopLength, track.Title);
      }

      // UTF-8 without BOM decodes on the first try when the file is read back.
      File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
    }
    #endregion
  }
}
