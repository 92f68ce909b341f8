/*
 * Reads a thplay.ini file as Shift_JIS. For each entry in its List section, it looks up the
 * matching known product and prints that product's title and installed BGM source path. Entries
 * that match no product are skipped silently.
 */
using System;
using System.Text;

using Selraren.Formats.Ini;
using Selraren.Formats.Thbgm;

namespace Selraren.Applications.ThbgmExtractor {
  public static class Thplay {
    public const string ApplicationConfigFileName = "thplay.ini";

    public static void ImportApplicationConfig(string file)
    {
      var doc = IniDocument.Load(file, Encoding.GetEncoding("shift_jis"));

      foreach (var entry in doc["List"]) {
        var product = ProductInfo.FindMatchedProduct(entry.Value, ThbgmExtractor.Products);
        if (product != null) {
          Console.WriteLine(
            "imported installed bgm source path: {0} => {1}",
            product.Title,
            product.InstalledBgmSourcePath
          );
        }
      }
    }
  }
}
