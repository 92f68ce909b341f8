using System;
using System.IO;
using System.Linq;

namespace Selraren.IO {
  public static class PathUtils {
    // the characters Windows forbids, also on other platforms, so that names stay portable
    private static readonly char[] InvalidFileNameChars =
      Path.GetInvalidFileNameChars().Union("\"<>|:*?\\/").Union(Enumerable.Range(0, 32).Select(c => (char)c)).ToArray();

    private static readonly char[] InvalidPathChars =
      Path.GetInvalidPathChars().Union("\"<>|*?").Union(Enumerable.Range(0, 32).Select(c => (char)c)).ToArray();

    private const string ShellSafeChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789._-+";

    public static bool AreExtensionEqual(string path, string extension)
    {
      return string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase);
    }

    public static string ReplaceInvalidFileNameCharsWithBlanks(string s)
    {
      return Replace(s, InvalidFileNameChars, " ");
    }

    public static string ReplaceInvalidPathCharsWithBlanks(string s)
    {
      return Replace(s, InvalidPathChars, " ");
    }

    public static string RemoveInvalidFileNameChars(string s)
    {
      return Replace(s, InvalidFileNameChars, string.Empty);
    }

    // true when the file name holds a character that a shell or an encoder may misread
    // (blanks, quotes, metacharacters, non-ASCII); the directory part is not checked, renaming cannot change it
    public static bool ContainsShellEscapeChar(string path)
    {
      return Path.GetFileName(path).Any(c => ShellSafeChars.IndexOf(c) < 0);
    }

    public static string ChangeFileName(string path, string newFileName)
    {
      return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, newFileName);
    }

    // renames the file to a random shell-safe name in the same directory, keeping its extension
    public static string RenameUnique(string path)
    {
      string newPath;

      do {
        newPath = ChangeFileName(path, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + Path.GetExtension(path));
      } while (File.Exists(newPath) || Directory.Exists(newPath));

      File.Move(path, newPath);

      return newPath;
    }

    private static string Replace(string s, char[] chars, string replacement)
    {
      return string.Join(replacement, s.Split(chars));
    }
  }
}
