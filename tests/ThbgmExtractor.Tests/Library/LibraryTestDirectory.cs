using System;
using System.IO;

namespace ThbgmExtractor.Tests {
  // a fresh directory under the temp path, deleted on Dispose
  public sealed class LibraryTestDirectory : IDisposable {
    public string Path { get; private set; }

    public LibraryTestDirectory()
    {
      Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "thbgm-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path);
    }

    public string Combine(string name)
    {
      return System.IO.Path.Combine(Path, name);
    }

    public void Dispose()
    {
      Directory.Delete(Path, true);
    }
  }
}
