using System;
using System.IO;

using Selraren.Formats.Thbgm;

namespace ThbgmExtractor.Tests {
  // a title file with three short tracks and a BGM file for them in a temporary directory
  sealed class FormsTestData : IDisposable {
    public string Directory { get; private set; }
    public string BgmSourcePath { get; private set; }
    public ProductInfo Product { get; private set; }

    public FormsTestData()
    {
      Directory = Path.Combine(Path.GetTempPath(), "thbgm-forms-" + Guid.NewGuid().ToString("N"));
      System.IO.Directory.CreateDirectory(Directory);

      BgmSourcePath = Path.Combine(Directory, "thbgm.dat");
      File.WriteAllBytes(BgmSourcePath, new byte[0x900]);

      var titleFile = Path.Combine(Directory, "titles_th99.txt");
      File.WriteAllText(titleFile, "@th99,Test Product\n@thbgm.dat\n0,100,200,First\n300,100,200,Second\n600,100,200,Third\n");
      Product = ProductInfo.LoadFrom(titleFile);
    }

    public void Dispose()
    {
      try {
        System.IO.Directory.Delete(Directory, true);
      }
      catch (IOException) {
      }
    }
  }
}
