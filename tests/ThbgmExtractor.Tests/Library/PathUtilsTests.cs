/*
 * Checks PathUtils string helpers on fixed inputs and RenameUnique on a real file in a fixture
 * directory. The expected strings treat '/', ':', '?' and '"' as invalid in file names. They also
 * show that '/' survives when only invalid path characters are replaced.
 */
using System;
using System.IO;
using Selraren.IO;
using Xunit;

namespace ThbgmExtractor.Tests {
  public class PathUtilsTests {
    [Fact]
    public void InvalidCharsAreReplacedOrRemoved()
    {
      // Each invalid character becomes exactly one blank, or is dropped in the Remove variant.
      Assert.Equal("a b c d e", PathUtils.ReplaceInvalidFileNameCharsWithBlanks("a/b:c?d\"e"));
      Assert.Equal("abcde", PathUtils.RemoveInvalidFileNameChars("a/b:c?d\"e"));
      Assert.Equal("a/b c d", PathUtils.ReplaceInvalidPathCharsWithBlanks("a/b|c*d"));
    }

    [Fact]
    public void AreExtensionEqualIgnoresCase()
    {
      Assert.True(PathUtils.AreExtensionEqual("dir/Config.INI", ".ini"));
      // Only the last extension is compared, so ".bak" does not match ".ini".
      Assert.False(PathUtils.AreExtensionEqual("dir/config.ini.bak", ".ini"));
    }

    [Fact]
    public void ContainsShellEscapeCharLooksAtTheFileNameOnly()
    {
      // The directory "a b" contains a space yet the result is false. Letters, digits, '_', '-'
      // and '.' in the file name pass.
      Assert.False(PathUtils.ContainsShellEscapeChar("/tmp/a b/Track_01-x.wav"));
      // A space, non-ASCII letters or '$' in the file name each make the result true.
      Assert.True(PathUtils.ContainsShellEscapeChar("/tmp/01 title.wav"));
      Assert.True(PathUtils.ContainsShellEscapeChar("/tmp/東方.wav"));
      Assert.True(PathUtils.ContainsShellEscapeChar("/tmp/a$b.wav"));
    }

    [Fact]
    public void RenameUniqueMovesTheFileToAShellSafeName()
    {
      using (var dir = new BgmFixture()) {
        var path = dir.PathOf("01 a&b.wav");
        File.WriteAllText(path, "data");

        // The source name holds a space and '&'. The result stays in the same directory with the
        // same extension, the old path disappears and the content moves along.
        var renamed = PathUtils.RenameUnique(path);

        Assert.Equal(dir.Directory, Path.GetDirectoryName(renamed));
        Assert.Equal(".wav", Path.GetExtension(renamed));
        Assert.False(PathUtils.ContainsShellEscapeChar(renamed));
        Assert.False(File.Exists(path));
        Assert.Equal("data", File.ReadAllText(renamed));
        Assert.Equal(dir.PathOf("x.flac"), PathUtils.ChangeFileName(renamed, "x.flac"));
      }
    }
  }
}
