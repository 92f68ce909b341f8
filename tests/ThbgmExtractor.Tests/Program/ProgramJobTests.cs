/*
 * Drives the extractor's jobs end to end on a tiny product. The constructor writes a two-track
 * title file, a matching thbgm.dat of constant samples and a copy of the shipped Encoders.conf
 * into a fixture directory. It then sets the program's private static searchDirectory there
 * through reflection and reloads config, products and encoders. The tests share this static
 * program state, so they belong to the "Program" collection, whose tests xUnit does not run in
 * parallel. Extract runs a job as the main window would, pumping Windows Forms messages until the
 * worker completes. Other tests cover saving and loading configs, importing other tools' settings,
 * reloading title and encoder files, and UI controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Selraren.Applications.ThbgmExtractor;
using Selraren.Formats.Playlists;
using Selraren.Formats.Thbgm;
using Selraren.Windows.Forms.ThbgmPlayer;
using Xunit;

using Program = Selraren.Applications.ThbgmExtractor.ThbgmExtractor;

namespace ThbgmExtractor.Tests {
  /// <summary>プログラムの各ジョブ: exe の隣の作業ディレクトリに小さな作品 (2曲) と thbgm.dat を置いて動かす</summary>
  [Collection("Program")]
  public class ProgramJobTests : IDisposable {
    /// <summary>
    /// Written into the title file as the product's GUID; the THxxBGM import test looks the product
    /// up by it.
    /// </summary>
    const string Guid = "{11111111-2222-3333-4444-555555555555}";
    /// <summary>
    /// Byte lengths: frame counts times 4, since WriteBgm stores each frame as two equal 16-bit
    /// samples.
    /// </summary>
    const int Intro = 2205 * 4, Loop = 4410 * 4; // 0.05 s, 0.1 s

    readonly BgmFixture dir = new BgmFixture();
    readonly string bgm;

    public ProgramJobTests()
    {
      // Header lines, then the product line, the BGM file name and two track lines. Each track
      // line holds a hex offset, intro length and loop length, then a title. Track Two starts
      // where track One's loop ends and has the same lengths.
      File.WriteAllText(dir.PathOf("titles_tx.txt"), string.Format(
        "#shortname: 東方試験\n#creator: Tester\n#releasedate: 2020-01-02\n#thxxbgmguid: {0}\n@tx,Test Product\n@thbgm.dat\n{1:X},{2:X},{3:X},One\n{4:X},{2:X},{3:X},Two\n",
        Guid, BgmFixture.Padding, Intro, Loop, BgmFixture.Padding + Intro + Loop));
      // 2 × (Intro + Loop) / 4 frames cover both tracks; every sample is 1000, which the WAV test
      // checks.
      bgm = dir.WriteBgm("thbgm.dat", Enumerable.Repeat((short)1000, 2 * (Intro + Loop) / 4).ToArray());
      // Copied from the test's output directory, so the encoder tests use the shipped definitions.
      File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders.conf"), dir.PathOf("Encoders.conf"));

      // The field is static and outlives each test, so every constructor sets it again to that
      // test's own directory before reloading.
      typeof(Program).GetField("searchDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir.Directory);
      Config.Load(dir.Directory);
      Program.ReloadProductInfoes();
      Program.ReloadEncoderConfig();
    }

    public void Dispose()
    {
      dir.Dispose();
    }

    ProductInfo Product {
      // Single fails unless exactly one loaded product has the prefix "tx".
      get { return Program.Products.Single(p => p.Prefix == "tx"); }
    }

    ExtractionConfig NewConfig(ProductInfo product = null)
    {
      product = product ?? Product;
      var config = new ExtractionConfig() { Product = product, BgmSourcePath = bgm, OutputDirectory = dir.PathOf("out") };

      // One Track per TrackInfo. Unchecking the second leaves only One to extract unless a test
      // re-checks it.
      config.Tracks = product.Tracks.Select(t => new Track(t)).ToList().AsReadOnly();
      config.Tracks[1].Checked = false;

      return config;
    }

    // MainDialog と同じく: 抽出設定ダイアログ (OKで閉じる) を通した設定で ExtractBackgroundWorker を走らせる
    ExtractionConfig Extract(ExtractionConfig baseConfig, bool abort = false)
    {
      using (var dialog = new ExtractionConfigDialog(baseConfig))
      using (var worker = new ExtractBackgroundWorker())
      using (var done = new ManualResetEvent(false)) {
        // The dialog closes as soon as it is shown, as if OK were pressed, so ConfigureExtraction
        // returns true without input. dialog.Config is the resulting config.
        dialog.Shown += delegate { dialog.DialogResult = DialogResult.OK; };
        Assert.True(dialog.ConfigureExtraction(null, false));

        var config = dialog.Config;
        RunWorkerCompletedEventArgs result = null;

        Directory.CreateDirectory(config.OutputDirectory);
        worker.RunWorkerCompleted += (s, e) => { result = e; done.Set(); };
        worker.RunWorkerAsync(config);
        // Cancelling right after the start makes the cancellation arrive while the first track is
        // still being written.
        if (abort)
          worker.CancelAsync();

        for (var i = 0; !done.WaitOne(10); i++) { // 完了通知は UI スレッドに届く
          // Fails after 6000 polls of 10 ms, about a minute.
          Assert.True(i < 6000);
          Application.DoEvents();
        }
        Assert.Null(result.Error);
        Assert.Equal(abort, result.Cancelled);

        return config;
      }
    }

    string OutputOf(string name)
    {
      return dir.PathOf(Path.Combine("out", name));
    }

    [Fact]
    public void ExtractsCheckedTracksToWavWithRiffInfo()
    {
      var config = Extract(NewConfig());

      // The dialog's config keeps only checked tracks, so unchecked Two is gone.
      Assert.Single(config.Tracks);
      var wav = File.ReadAllBytes(OutputOf("1. One.wav"));
      // The expected data size is the effect's total length converted to bytes in the track's
      // stream format.
      var length = config.Tracks[0].TrackInfo.StreamFormat.ToAlignedByteCount(config.Tracks[0].Effect.TotalLength);

      Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
      Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
      // The header is padded so the "data" chunk header ends at 0x800 and the samples start there.
      // The RIFF size is the file length minus 8, and the INFO chunk with INAM follows the sample
      // data.
      Assert.Equal("data", Encoding.ASCII.GetString(wav, 0x800 - 8, 4));
      Assert.Equal(length, BitConverter.ToInt32(wav, 0x800 - 4));
      Assert.Equal(1000, BitConverter.ToInt16(wav, 0x800));
      Assert.Contains("INAM", Encoding.ASCII.GetString(wav, 0x800 + (int)length, wav.Length - 0x800 - (int)length));
      Assert.False(File.Exists(OutputOf("2. Two.wav")));
      config.EncoderConfig = null; // 上書き確認に出す出力ファイル
      Assert.Equal(new[] { OutputOf("1. One.wav") }, ExtractBackgroundWorker.GetOutputFilePaths(config));
    }

    [Fact]
    public void ExtractsWavWithId3Tag()
    {
      var baseConfig = NewConfig();
      baseConfig.TagFormat = TagFormat.WavRiffInfoWithID3;
      Extract(baseConfig);

      using (var file = TagLib.File.Create(OutputOf("1. One.wav"))) {
        Assert.Equal("One", file.GetTag(TagLib.TagTypes.Id3v2).Title);
        Assert.Equal("Test Product", file.GetTag(TagLib.TagTypes.Id3v2).Album);
        // The year comes from the title file's #releasedate line.
        Assert.Equal(2020u, file.Tag.Year);
      }
    }

    [Theory]
    [InlineData("FLAC", ".flac", false)]
    [InlineData("FLAC", ".flac", true)]
    [InlineData("FLAC (stdin)", ".flac", false)]
    [InlineData("MP3 (lame, stdin)", ".mp3", false)]
    public void ExtractsThroughEncoderWithItsTag(string encoderName, string extension, bool keepWav)
    {
      var baseConfig = NewConfig();
      // Each name must match exactly one entry in the copied Encoders.conf. With keepWav the
      // intermediate WAV is kept.
      baseConfig.EncoderConfig = Program.EncoderConfigs.Single(c => c.Name == encoderName);
      baseConfig.SaveSourceAfterEncode = keepWav;
      Extract(baseConfig);

      using (var file = TagLib.File.Create(OutputOf("1. One" + extension))) {
        Assert.Equal("One", file.Tag.Title);
        Assert.True(file.Properties.Duration > TimeSpan.FromSeconds(10));
      }
      // 残した WAV は元の名前に戻る
      Assert.Equal(keepWav ? new[] { OutputOf("1. One.wav") } : new string[0], Directory.GetFiles(OutputOf(""), "*.wav"));
    }

    [Fact]
    public void ExtractsWithPlaylist()
    {
      var baseConfig = NewConfig();
      // Takes the first entry whose Format is set; entries with a null Format are skipped.
      baseConfig.PlaylistFormat = PlaylistFormat.Formats.First(f => f.Format != null);
      baseConfig.PlaylistPath = OutputOf("list" + baseConfig.PlaylistFormat.DefaultExtension);
      // Both tracks are checked, so both appear in the playlist.
      baseConfig.Tracks[1].Checked = true;
      Extract(baseConfig);

      var playlist = File.ReadAllText(baseConfig.PlaylistPath);
      Assert.Contains("1. One.wav", playlist);
      Assert.Contains("2. Two.wav", playlist);

      // 名前が出力フォルダの頭と同じフォルダのプレイリストは絶対パスで指す
      Directory.CreateDirectory(dir.PathOf("ou"));
      // Saved directly through TrackPlaylist with one track mapped to its output file. "ou" is a
      // string prefix of "out".
      TrackPlaylist.Save(dir.PathOf(Path.Combine("ou", "list.m3u")), new Dictionary<Track, string>() { {baseConfig.Tracks[0], OutputOf("1. One.wav")} }, baseConfig.PlaylistFormat);
      Assert.Contains(OutputOf("1. One.wav"), File.ReadAllText(dir.PathOf(Path.Combine("ou", "list.m3u"))));

      // 既定のプレイリスト名は作品名 (ファイル名に使えない文字は空白、. はそのまま)
      File.WriteAllText(dir.PathOf("titles_ty.txt"), File.ReadAllText(dir.PathOf("titles_tx.txt")).Replace("@tx,Test Product", "@ty,Test 1.5/Product"));
      // A second product with prefix ty. PlaylistPath is left unset on this config, so the default
      // name applies.
      baseConfig = NewConfig(ProductInfo.LoadFrom(dir.PathOf("titles_ty.txt")));
      baseConfig.PlaylistFormat = PlaylistFormat.Formats.First(f => f.Format != null);
      Extract(baseConfig);

      // "Test 1.5/Product" becomes "Test 1.5 Product".
      Assert.True(File.Exists(OutputOf("Test 1.5 Product" + baseConfig.PlaylistFormat.DefaultExtension)));
    }

    [Fact]
    public void AbortsExtraction()
    {
      var baseConfig = NewConfig();
      // 3000 repeats make track One long enough for the cancel to land during it. Two is checked
      // too but must never be written.
      baseConfig.Tracks[0].Effect.SetTimesToRepeat(baseConfig.Tracks[0].TrackInfo, 3000);
      baseConfig.Tracks[1].Checked = true;
      Extract(baseConfig, abort: true);

      Assert.False(File.Exists(OutputOf("2. Two.wav")));
    }

    [Fact]
    public void SavesAndLoadsExtractionConfig()
    {
      var config = NewConfig();
      // Five repeats and a comment differ from the defaults, so matching values after loading show
      // they were saved.
      config.Tracks[0].Effect.SetTimesToRepeat(config.Tracks[0].TrackInfo, 5);
      config.TrackTags[config.Tracks[0].TrackInfo].Comment = "comment";
      config.Save(dir.PathOf("config.ini"));

      var loaded = ExtractionConfig.LoadFrom(dir.PathOf("config.ini"));

      // Loading resolves the product to the instance already in Program.Products.
      Assert.Same(Product, loaded.Product);
      Assert.Equal(bgm, loaded.BgmSourcePath);
      Assert.Equal(config.Tracks[0].Effect.TotalLength, loaded.Tracks[0].Effect.TotalLength);
      Assert.False(loaded.Tracks[1].Checked);
      Assert.Equal("comment", loaded.TrackTags[loaded.Tracks[0].TrackInfo].Comment);
    }

    [Fact]
    public void ExportsAndImportsTHxxBGMFadeoutSettings()
    {
      var config = NewConfig();
      config.Tracks[0].Effect.SetTimesToRepeat(config.Tracks[0].TrackInfo, 3);
      config.Tracks[1].Effect.SetFadingCurve(FadingCurveType.Linear, true);
      config.Tracks[0].Effect.SetFadingCurve(FadingCurveType.Exponential, 10, true);
      // If the save only overwrote the start of the file, the leftover characters would remain and
      // reach the load below.
      File.WriteAllText(dir.PathOf("x.fsx"), new string('x', 100000)); // より長い古いファイルを上書きする
      config.SaveAsTHxxBGMFadeoutSettings(dir.PathOf("x.fsx"));

      // LoadFrom also reads the .fsx format. Lengths are compared with a 1 ms tolerance.
      var loaded = ExtractionConfig.LoadFrom(dir.PathOf("x.fsx"));

      Assert.Same(Product, loaded.Product);
      for (var i = 0; i < 2; i++) {
        Assert.Equal(config.Tracks[i].Effect.TotalLength.TotalMilliseconds, loaded.Tracks[i].Effect.TotalLength.TotalMilliseconds, 1);
        Assert.Equal(config.Tracks[i].Effect.FadingLength.TotalMilliseconds, loaded.Tracks[i].Effect.FadingLength.TotalMilliseconds, 1);
      }
      Assert.Equal(FadingCurveType.Linear, loaded.Tracks[1].Effect.FadingCurveType);
      Assert.Equal(10, loaded.Tracks[0].Effect.FadingCurveCoefficient);
      loaded.Clone().Save(dir.PathOf("loaded.ini")); // 読み込んだ設定にもタグがある
    }

    [Fact]
    public void ImportsThplayApplicationConfig()
    {
      // A Shift_JIS file mapping the product's #shortname to the BGM path.
      File.WriteAllText(dir.PathOf("thplay.ini"), "[List]\r\n東方試験=" + bgm + "\r\n", Encoding.GetEncoding("shift_jis"));

      Thplay.ImportApplicationConfig(dir.PathOf("thplay.ini"));

      Assert.Equal(bgm, Product.InstalledBgmSourcePath);
    }

    [Fact]
    public void ImportsTHxxBGMSettings()
    {
      // Item2's BgmPath is the directory, not the file; the assertion shows the import resolves it
      // to thbgm.dat.
      File.WriteAllText(dir.PathOf("setting.xml"), string.Format(
        "<THxxBGMSettings><BgmPath><Count>2</Count><Item1><Use>1</Use><Guid>{0}</Guid><BgmPath>{2}</BgmPath></Item1><Item2><Use>1</Use><Guid>{1}</Guid><BgmPath>{2}</BgmPath></Item2></BgmPath></THxxBGMSettings>",
        System.Guid.NewGuid().ToString("B"), Guid, dir.Directory)); // 知らない作品の次の項目も読む

      THxxBGM.ImportTHxxBGMSettings(dir.PathOf("setting.xml"));

      Assert.Equal(bgm, Product.InstalledBgmSourcePath);
    }

    [Fact]
    public void TagListShowsTagEditsAfterTheTagsAreSetAgain()
    {
      var config = NewConfig();

      using (var list = new TrackTagListView()) {
        list.SetTrackTags(config.TrackTags.Values);
        list.SetTrackTags(config.TrackTags.Values); // 同じタグでもう一度 (外した項目はもう変更を受けない)
        var item = (TrackTagListViewItem)list.Items[0];
        item.TrackTag.Title = "Edited";

        // Column 1 shows the title, and it reflects the edit made after the second SetTrackTags.
        Assert.Equal("Edited", item.SubItems[1].Text);
      }
    }

    [Fact]
    public void ExportsEmbeddedTitleFileAndReloadsIt()
    {
      var embedded = ProductInfo.EmbeddedProducts[0];
      // Exports the first embedded product as a title file next to the program. After reloading, a
      // non-embedded th08 product sits alongside the embedded one and must match it.
      embedded.Save(dir.PathOf("titles_th08.txt"));

      Program.ReloadProductInfoes();

      var reloaded = Program.Products.Single(p => p.Prefix == "th08" && !p.IsEmbedded);
      Assert.Equal(embedded.Title, reloaded.Title);
      Assert.Equal(embedded.ReleaseDate, reloaded.ReleaseDate);
      Assert.Equal(embedded.Tracks.Select(t => t.Title), reloaded.Tracks.Select(t => t.Title));
    }

    [Fact]
    public void ReloadsEncoderConfig()
    {
      // Copy is complete. Broken lacks arguments and an extension and must not be listed. The list
      // starts with EncoderConfig.Empty, and "wav2" gains a leading dot.
      File.WriteAllText(dir.PathOf("Encoders.conf"), "[Copy]\nexecutable=cp\narguments=\"$THBGM_INPUTFILEPATH\" \"$THBGM_OUTPUTFILEPATH\"\nextension=wav2\n[Broken]\nexecutable=cp\n");

      Program.ReloadEncoderConfig();

      Assert.Equal(new[] { EncoderConfig.Empty.Name, "Copy" }, Program.EncoderConfigs.Select(c => c.Name));
      Assert.Equal(".wav2", Program.EncoderConfigs[1].OutputExtension);
    }

    [Fact]
    public void MatchesProductOfBgmFileGivenOnCommandLine()
    {
      // Matching also records the file as the product's installed BGM path, checked next.
      Assert.Same(Product, ProductInfo.FindMatchedProduct(bgm, Program.Products));
      Assert.Equal(bgm, Product.InstalledBgmSourcePath);
    }

    [Fact]
    public void SavesAndLoadsSettingsFile()
    {
      Product.InstalledBgmSourcePath = bgm;
      Config.CollectiveEffectEditDefaults.TimesToRepeat = 7;
      Config.MainDialogState.PlayerVolume = 33;
      Config.Save(Program.Products);

      // In-memory values are changed after saving, so only reloading can bring back 7 and 33.
      Config.CollectiveEffectEditDefaults.TimesToRepeat = 2;
      Config.MainDialogState.PlayerVolume = 75;
      Config.Load(dir.Directory);
      // Products are reloaded so that InstalledBgmSourcePath comes from the saved settings.
      Program.ReloadProductInfoes();

      Assert.Equal(7, Config.CollectiveEffectEditDefaults.TimesToRepeat);
      Assert.Equal(33, Config.MainDialogState.PlayerVolume);
      Assert.Equal(bgm, Product.InstalledBgmSourcePath);
    }

    [Fact]
    public void MainWindowShowsTheFirstProductAndItsTracks()
    {
      using (var dialog = new MainDialog()) {
        // Single requires exactly one track list in the whole control tree.
        var list = Descendants(dialog).OfType<ExtendedTrackListView>().Single();

        Assert.Same(Program.Products[0], list.Product);
        Assert.Equal(Program.Products[0].Tracks.Count, list.TrackItems.Count());
      }
    }

    static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
    {
      // Pre-order walk: each child is followed by its own descendants, recursively.
      return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
  }
}
