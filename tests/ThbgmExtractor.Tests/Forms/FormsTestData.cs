using System.IO;

using Selraren.Formats.Thbgm;

namespace ThbgmExtractor.Tests {
  // a title file with three short tracks and a BGM file for them in a temporary directory
  sealed class FormsTestData : BgmFixture {
    public string BgmSourcePath { get; private set; }
    public ProductInfo Product { get; private set; }

    public FormsTestData()
    {
      BgmSourcePath = PathOf("thbgm.dat");
      // The 0x900 bytes end exactly where the third track ends (0x600 + 0x100 + 0x200).
      File.WriteAllBytes(BgmSourcePath, new byte[0x900]);

      Product = LoadTitleFile("@th99,Test Product\n@thbgm.dat\n0,100,200,First\n300,100,200,Second\n600,100,200,Third\n");
    }
  }
}
