/*
 * Checks how a track becomes text. $-tokens in a format string are filled from the third track of
 * the embedded th08 product, and title unification options change the width, spacing and dash
 * characters of titles. Each test builds its own BgmFixture and disposes it afterwards.
 */
using System;

using Selraren.Formats.Thbgm;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class TrackFormatTests : IDisposable {
    readonly BgmFixture fixture = new BgmFixture();

    public void Dispose()
    {
      fixture.Dispose();
    }

    /// <summary>
    /// Tracks[2] gives track number 3, written as 03 when ZeroPadding is set. An unknown token is
    /// left as written, and $prefix is still found when an underscore follows it.
    /// </summary>
    [Theory]
    [InlineData(true, "$trackno|$tracks|$title|$creator|$product|$pshort1|$pshort2|$pshortest|$prefix|$ryear|$rmonth|$rday",
                "03|21|蠢々秋月　～ Mooned Insect|上海アリス幻樂団|東方永夜抄　～ Imperishable Night.|東方永夜抄|永夜抄|永|th08|2004|08|15")]
    [InlineData(false, "No$trackno. $title", "No3. 蠢々秋月　～ Mooned Insect")]
    [InlineData(true, "$prefix_$trackno $unknown", "th08_03 $unknown")]
    public void ToStringReplacesTokens(bool zeroPadding, string format, string expected)
    {
      var track = ProductInfo.EmbeddedProducts[0].Tracks[2];

      Assert.Equal(expected, track.ToString(format, new TrackFormatInfo() {ZeroPadding = zeroPadding}));
    }

    [Fact]
    public void ToStringUnifiesTitles()
    {
      var track = ProductInfo.EmbeddedProducts[0].Tracks[2];
      var info = new TrackFormatInfo() {TitleUnificationOptions = TitleUnificationOptions.TwoSpaces | TitleUnificationOptions.WaveDash};

      // TwoSpaces turns each ideographic space into two ASCII spaces, and WaveDash turns the
      // fullwidth tilde into a wave dash, in both the track title and the product title.
      Assert.Equal("蠢々秋月  〜 Mooned Insect / 東方永夜抄  〜 Imperishable Night.", track.ToString("$title / $product", info));
    }

    /// <summary>
    /// WaveDashMask, the two tilde options together, leaves both characters unchanged. Katakana
    /// merges a half-width kana and its voiced mark into one character, and the choonpu option
    /// changes a hyphen only when it follows katakana.
    /// </summary>
    [Theory]
    [InlineData(TitleUnificationOptions.None, "A～B〜　C", "A～B〜　C")]
    [InlineData(TitleUnificationOptions.WaveDash, "A～B〜", "A〜B〜")]
    [InlineData(TitleUnificationOptions.FullwidthTilde, "A～B〜", "A～B～")]
    [InlineData(TitleUnificationOptions.WaveDashMask, "A～B〜", "A～B〜")]
    [InlineData(TitleUnificationOptions.TwoSpaces, "A　B  C", "A  B  C")]
    [InlineData(TitleUnificationOptions.Ideographic, "A　B  C", "A　B　C")]
    [InlineData(TitleUnificationOptions.Katakana, "ｶﾞｰﾙｽﾞ｡ＡB", "ガールズ。ＡB")]
    [InlineData(TitleUnificationOptions.DoubleByte, "ＡＢＣ１２３！～ｶ", "ABC123!～ｶ")]
    [InlineData(TitleUnificationOptions.ReplaceKatakanaChoonpuWithEntity, "スタ-ト－A-B", "スタートーA-B")]
    [InlineData(TitleUnificationOptions.Katakana | TitleUnificationOptions.DoubleByte | TitleUnificationOptions.ReplaceKatakanaChoonpuWithEntity,
                "ﾃｽﾄ－ＡＢ", "テストーAB")]
    public void TitleUnificationOptionChangesTitle(TitleUnificationOptions options, string title, string expected)
    {
      // The title is placed in a minimal one-track file so that the product title is the one being
      // unified.
      var productWithTitle = fixture.LoadTitleFile("@tx," + title + "\n@test.dat\n0,4,4,t\n");

      Assert.Equal(expected, productWithTitle.GetUnifiedTitle(options));
    }
  }
}
