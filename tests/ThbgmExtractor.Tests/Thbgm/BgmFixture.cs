/*
 * Each instance creates a unique temporary directory, writes title files and BGM data files into
 * it, and deletes it on Dispose. CreateProduct and WriteBgm use the same Padding and 4 bytes per
 * frame. So a product made by CreateProduct describes a file written by WriteBgm with the intro
 * frames followed by the loop frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Selraren.Formats.Thbgm;

namespace ThbgmExtractor.Tests {
  /// <summary>一時ディレクトリに小さな BGM ファイルとタイトルファイルを作る</summary>
  public class BgmFixture : IDisposable {
    /// <summary>
    /// Zero bytes before the first frame; CreateProduct uses it as the track's offset.
    /// </summary>
    public const int Padding = 8;

    public string Directory { get; private set; }

    public BgmFixture()
    {
      Directory = Path.Combine(Path.GetTempPath(), "thbgmtest-" + Guid.NewGuid().ToString("N"));
      System.IO.Directory.CreateDirectory(Directory);
    }

    public string PathOf(string name)
    {
      return Path.Combine(Directory, name);
    }

    public ProductInfo LoadTitleFile(string content, Encoding encoding = null)
    {
      // A random name keeps repeated calls from overwriting each other's files.
      var file = PathOf("titles_" + Guid.NewGuid().ToString("N") + ".txt");

      // Defaults to UTF-8 without a byte order mark.
      File.WriteAllText(file, content, encoding ?? new UTF8Encoding(false));

      return ProductInfo.LoadFrom(file);
    }

    /// <summary>1曲の作品。intro と loop はフレーム (左右同じ値) の並び</summary>
    public ProductInfo CreateProduct(short[] intro, short[] loop, string bgmFileName = "test.dat", string title = "Song")
    {
      // Offset, intro length and loop length are written in hex, with the lengths in bytes.
      return LoadTitleFile(string.Format("@tx,Test\n@{0}\n{1:X},{2:X},{3:X},{4}\n", bgmFileName, Padding, intro.Length * 4, loop.Length * 4, title));
    }

    public string WriteBgm(string name, short[] frames)
    {
      // Each short is written twice, as left and right, in BitConverter's host byte order.
      var bytes = new byte[Padding].Concat(frames.SelectMany(f => BitConverter.GetBytes(f).Concat(BitConverter.GetBytes(f)))).ToArray();
      var path = PathOf(name);

      File.WriteAllBytes(path, bytes);

      return path;
    }

    public void Dispose()
    {
      // An IOException is ignored, so a directory still in use stays behind instead of failing the
      // test.
      try {
        System.IO.Directory.Delete(Directory, true);
      }
      catch (IOException) {
      }
    }
  }
}
