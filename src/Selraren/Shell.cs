using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Selraren {
  public static class Shell {
    // runs "fileName arguments" through the OS shell, so that the arguments may refer to environment variables
    public static ProcessStartInfo CreateProcessStartInfo(string fileName, string arguments)
    {
      if (fileName.IndexOf(' ') >= 0 && !fileName.StartsWith("\"", StringComparison.Ordinal))
        fileName = "\"" + fileName + "\"";

      var command = string.IsNullOrEmpty(arguments) ? fileName : fileName + " " + arguments;
      ProcessStartInfo startInfo;

      if (Runtime.IsRunningOnWindows)
        startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe", "/s /c \"" + command + "\"");
      else
        startInfo = new ProcessStartInfo("/bin/sh", "-c " + QuoteArgument(command));

      startInfo.UseShellExecute = false;

      return startInfo;
    }

    // quotes one argument of ProcessStartInfo.Arguments as mono on Unix splits it (like sh's double quotes)
    internal static string QuoteArgument(string argument)
    {
      return "\"" + Regex.Replace(argument, "[\\\\\"$`]", "\\$0") + "\"";
    }
  }
}
