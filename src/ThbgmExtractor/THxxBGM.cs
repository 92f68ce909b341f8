/*
 * Reads a THxxBGM settings XML file and walks its numbered BgmPath items. Each enabled item's Guid
 * selects a known product, and the item's folder joined with that product's default bgm file name
 * is checked to resolve back to the same product. On a match the product's installed source path
 * is written to the console.
 */
using System;
using System.IO;
using System.Linq;

using Selraren.Xml;

namespace Selraren.Applications.ThbgmExtractor {
  public static class THxxBGM {
    public const string THxxBGMSettingsFileName = "setting.xml";

    public static void ImportTHxxBGMSettings(string file)
    {
      var xmldoc = new System.Xml.XmlDocument();

      xmldoc.Load(file);

      // A missing or empty Count reads as 0, so the loop does not run.
      var bgm_path_count = xmldoc.GetSingleNodeValueOf<int>("/THxxBGMSettings/BgmPath/Count/text()",
                                                            0, System.Convert.ToInt32);

      // Items are numbered from 1, as Item1 through ItemN; a missing item node is skipped.
      for (int count = 1; count <= bgm_path_count; count++) {
        var node_item = xmldoc.SelectSingleNode(string.Format("/THxxBGMSettings/BgmPath/Item{0}", count));

        if (node_item == null)
          continue;

        // Only items whose Use value is exactly 1 are processed.
        if (node_item.GetSingleNodeValueOf<int>("Use/text()", 0, System.Convert.ToInt32) != 1)
          continue; // not use

        var guid = node_item.GetSingleNodeValueOf<Guid>("Guid/text()", Guid.Empty, System.Xml.XmlConvert.ToGuid);
        var product = ThbgmExtractor.Products.FirstOrDefault(p => p.THxxBGMProductGuid == guid);

        if (product == null)
          continue;

        // Only the file name of the default path is kept and joined to the configured folder; the
        // lookup result must be the same product instance for the message to print.
        if (Selraren.Formats.Thbgm.ProductInfo.FindMatchedProduct(Path.Combine(node_item.GetSingleNodeValueOf("BgmPath/text()"),
                                                                           Path.GetFileName(product.DefaultBgmSourcePath)),
                                                              ThbgmExtractor.Products) == product) {
          System.Console.WriteLine("imported installed bgm source path: {0} => {1}",
                                   product.Title,
                                   product.InstalledBgmSourcePath);
        }
      }
    }
  }
}
