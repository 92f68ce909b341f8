/*
 * Opens a directory in a separate process: explorer.exe with a double-quoted path on Windows,
 * otherwise xdg-open with the path escaped by Shell.QuoteArgument.
 */
using System.Diagnostics;

namespace Selraren.IO {
  public static class FileManager {
    // opens the directory in the desktop's file manager
    public static void Browse(string directory)
    {
      var startInfo = Runtime.IsRunningOnWindows
        ? new ProcessStartInfo("explorer.exe", "\"" + directory + "\"")
        : new ProcessStartInfo("xdg-open", Shell.QuoteArgument(directory));

      startInfo.UseShellExecute = false;

      // Disposing releases only the Process handle; it does not wait for the program to exit.
      using (Process.Start(startInfo)) {
      }
    }
  }
}
