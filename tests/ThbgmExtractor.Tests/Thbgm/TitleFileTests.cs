/*
 * Checks how ProductInfo reads and writes title files, its embedded product list, and how it
 * matches a BGM file on disk. Each test gets its own BgmFixture, which writes files under its
 * directory and is disposed after the test. LoadTitleFile turns given text into a ProductInfo,
 * while PathOf, WriteBgm and CreateProduct supply paths and matching products. The cases cover a
 * round trip of every field, a plain thplay-style file, malformed input and file matching.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Selraren.Formats.Thbgm;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class TitleFileTests : IDisposable {
    readonly BgmFixture fixture = new BgmFixture();

    public void Dispose()
    {
      fixture.Dispose();
    }

    [Fact]
    public void SaveThenLoadFromGivesEveryFieldBack()
    {
      // The first track line uses short hex fields, and the second uses eight-digit fields, so
      // both forms must parse. The first title contains a comma and still stays whole because the
      // title is the last field.
      var original = fixture.LoadTitleFile(
        "#shortname: 東方テスト\n#creator: 作者\n#releasedate: 2004-08-15\n#thxxbgmguid: {12345678-1234-1234-1234-123456789ABC}\n" +
        "@th99,東方テスト　～ Test.\n@thbgm.dat\n10,F1AC0,B2EA40,一曲目, comma\n00C20510,000AAE00,01563D00,二曲目\n");
      var first = fixture.PathOf("first.txt");
      var second = fixture.PathOf("second.txt");

      // The check compares two saved files, not the input with a saved file, so the written form
      // only has to stay stable once it has been reloaded.
      original.Save(first);
      var loaded = ProductInfo.LoadFrom(first);
      loaded.Save(second);

      Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
      Assert.Equal("東方テスト　～ Test.", loaded.Title);
      Assert.Equal("東方テスト", loaded.ShortName);
      Assert.Equal("th99", loaded.Prefix);
      Assert.Equal("作者", loaded.Creator);
      Assert.Equal(new DateTime(2004, 8, 15), loaded.ReleaseDate);
      Assert.Equal(new Guid("12345678-1234-1234-1234-123456789ABC"), loaded.THxxBGMProductGuid);
      Assert.Equal("thbgm.dat", loaded.DefaultBgmSourcePath);
      Assert.False(loaded.IsEmbedded);
      // Track numbers count from one in file order.
      Assert.Equal(new[] {"1:一曲目, comma", "2:二曲目"}, loaded.Tracks.Select(t => t.TrackNumber + ":" + t.Title));
      Assert.Same(loaded, loaded.Tracks[1].Product);
      var format = loaded.Tracks[1].StreamFormat;
      // Repeat position 0 maps to the second field, 0xAAE00, and position 1 maps to the second
      // plus the third, 0xAAE00 + 0x1563D00, both as aligned byte counts.
      Assert.Equal(0xAAE00, format.ToAlignedByteCount(loaded.Tracks[1].CalculateRepeatPosition(0)));
      Assert.Equal(0xAAE00 + 0x1563D00, format.ToAlignedByteCount(loaded.Tracks[1].CalculateRepeatPosition(1)));
      Assert.Contains("00C20510,000AAE00,01563D00,二曲目", File.ReadAllText(first));
    }

    [Fact]
    public void ThplayShiftJisFileWithoutExtraLinesLoads()
    {
      // This input has CRLF endings, a blank line, a '#' line without a key and Shift_JIS bytes.
      // Fields that are missing fall back to DateTime.MinValue, Guid.Empty and an empty string.
      var product = fixture.LoadTitleFile(
        "# thplay のコメント\r\n@th08,東方永夜抄　～ Imperishable Night.\r\n@thbgm.dat\r\n\r\n00000010,000F1AC0,00B2EA40,永夜抄　～ Eastern Night.\r\n",
        Encoding.GetEncoding("shift_jis"));

      Assert.Equal("東方永夜抄　～ Imperishable Night.", product.Title);
      Assert.Equal("永夜抄　～ Eastern Night.", product.Tracks.Single().Title);
      Assert.Equal(DateTime.MinValue, product.ReleaseDate);
      Assert.Equal(Guid.Empty, product.THxxBGMProductGuid);
      Assert.Equal(string.Empty, product.Creator);
    }

    /// <summary>
    /// The cases in order are an empty file, no source line, no track lines, a non-hex digit, too
    /// few fields, a date not in year-month-day form, and a title line without a prefix.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("@th01,Title\n10,20,30,no bgm line\n")]
    [InlineData("@th01,Title\n@a.dat\n")]
    [InlineData("@th01,Title\n@a.dat\n10,2G,30,bad hex\n")]
    [InlineData("@th01,Title\n@a.dat\n10,20,missing fields\n")]
    [InlineData("#releasedate: 15.08.2004\n@th01,Title\n@a.dat\n10,20,30,t\n")]
    [InlineData("@Title without prefix\n@a.dat\n10,20,30,t\n")]
    public void LoadFromThrowsOnBadFile(string content)
    {
      Assert.Throws<InvalidDataException>(() => fixture.LoadTitleFile(content));
    }

    [Fact]
    public void EmbeddedTh08HasAllTracks()
    {
      // Single also requires exactly one embedded product. Index 20 is the last of its 21 tracks.
      var th08 = ProductInfo.EmbeddedProducts.Single();

      Assert.True(th08.IsEmbedded);
      Assert.Equal("th08", th08.Prefix);
      Assert.Equal(new DateTime(2004, 8, 15), th08.ReleaseDate);
      Assert.Equal(21, th08.Tracks.Count);
      Assert.Equal("東方妖怪小町", th08.Tracks[20].Title);
      Assert.Equal(Guid.Empty, th08.THxxBGMProductGuid);
    }

    [Fact]
    public void SearchProductInfoFilesFindsOnlyTitleFiles()
    {
      // Both files are empty, and an empty file fails to load, so the search must choose files by
      // name without parsing them.
      File.WriteAllText(fixture.PathOf("titles_th01.txt"), "");
      File.WriteAllText(fixture.PathOf("other.txt"), "");

      Assert.Equal(new[] {"titles_th01.txt"},
                   ProductInfo.SearchProductInfoFiles(fixture.Directory, SearchOption.TopDirectoryOnly).Select(Path.GetFileName));
    }

    [Fact]
    public void FindMatchedProductChecksNameAndLength()
    {
      // Ten values match the 4 + 6 given to CreateProduct. A match needs that length and the file
      // name, and here the name matches in a different case.
      var frames = new short[10];
      var other = fixture.CreateProduct(new short[4], new short[6], "other.dat");
      var product = fixture.CreateProduct(new short[4], new short[6], "thbgm.dat");
      var products = new[] {other, product};

      var path = fixture.WriteBgm("THBGM.DAT", frames);
      Assert.Same(product, ProductInfo.FindMatchedProduct(path, products));
      // A successful match stores the file's full path on the product.
      Assert.Equal(Path.GetFullPath(path), product.InstalledBgmSourcePath);
      Assert.Equal(product.InstalledBgmSourcePath, product.InstalledOrDefaultBgmSourcePath);

      Assert.Null(ProductInfo.FindMatchedProduct(fixture.WriteBgm("wrong.dat", frames), products));

      // The upper-case file is deleted so that a case-insensitive file system does not keep it
      // under the name written next.
      File.Delete(path);
      // Nine values, one fewer than ten, must not match even though the name is right.
      var shortFile = fixture.WriteBgm("thbgm.dat", new short[9]);
      Assert.Null(ProductInfo.FindMatchedProduct(shortFile, products));
    }
  }
}
