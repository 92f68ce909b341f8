/*
 * Reads encoder definitions from an INI file, one per named section, and locates each encoder's
 * executable on the system search path. LoadFrom always puts the shared Empty entry first, so
 * callers get at least one choice even when the file is missing. A section that fails validation
 * is reported on the console and left out. GetExecutableFullPathAndVersion runs a where or which
 * lookup, applying the section's extra environment variables, then reads the found file's version
 * info.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

using Selraren;
using Selraren.Collections;
using Selraren.Formats.Ini;
using Selraren.IO;

namespace Selraren.Applications.ThbgmExtractor {
  public class EncoderConfig {
    public static readonly string ConfigFileName = "Encoders.conf";

    public static ReadOnlyCollection<EncoderConfig> LoadFrom(string configFile)
    {
      List<EncoderConfig> encoderConfigs = new List<EncoderConfig>();

      // Added before the file check so Empty is always index 0 of the returned list.
      encoderConfigs.Add(EncoderConfig.Empty);

      if (!File.Exists(configFile))
        return encoderConfigs.AsReadOnly();

      IniDocument document = IniDocument.Load(configFile);

      foreach (IniSection section in document.Sections) {
        // The default section holds entries outside any named section and describes no encoder.
        if (section.IsDefaultSection)
          continue;

        try {
          encoderConfigs.Add(new EncoderConfig(section));
        }
        catch (Exception ex) {
          Console.WriteLine("invalid encoder config '{0}': {1}", section.Name, ex.Message);
        }
      }

      return encoderConfigs.AsReadOnly();
    }

    public static readonly EncoderConfig Empty = new EncoderConfig(ThbgmExtractor.GetText("EncoderConfig_Empty_Name"), ".wav");

    /// <summary>
    /// Matches Empty by reference, so only the shared instance counts, not another config with the
    /// same name.
    /// </summary>
    public static bool IsNullOrEmpty(EncoderConfig encoderConfig)
    {
      if (encoderConfig == null)
        return true;

      if (encoderConfig == EncoderConfig.Empty)
        return true;

      return false;
    }

    public string Name {
      get; private set;
    }

    public string ExecutableFile {
      get; private set;
    }

    public string Arguments {
      get; private set;
    }

    public string OutputExtension {
      get; private set;
    }

    public bool UseStandardInputAsOutput {
      get; private set;
    }

    private Dictionary<string, string> additionalEnvironmentVariables;

    public IDictionary<string, string> AdditionalEnvironmentVariables {
      get { return additionalEnvironmentVariables.AsReadOnly(); }
    }

    private EncoderConfig(string name, string outputExtension)
    {
      this.Name = name;
      this.OutputExtension = outputExtension;
      this.UseStandardInputAsOutput = false;
    }

    /// <summary>
    /// Throws ArgumentException when executable, arguments or extension is missing or empty;
    /// LoadFrom catches this and skips the section.
    /// </summary>
    private EncoderConfig(IniSection section)
    {
      this.Name = section.Name;
      this.ExecutableFile = section["executable"];
      this.Arguments = section["arguments"];
      this.OutputExtension = section["extension"];

      if (string.IsNullOrEmpty(ExecutableFile)) {
        throw new ArgumentException("'executable' is null or empty");
      }

      ExecutableFile = Environment.ExpandEnvironmentVariables(ExecutableFile);

      if (string.IsNullOrEmpty(Arguments)) {
        throw new ArgumentException("'arguments' is null or empty");
      }

      if (string.IsNullOrEmpty(OutputExtension)) {
        throw new ArgumentException("'extension' is null or empty");
      }

      // Only a value equal to "yes", ignoring case, enables this; any other value, such as "true",
      // gives false, and a missing key uses the default false.
      UseStandardInputAsOutput = section.Get<bool>("stdin", false, delegate(string entry) {
        if (entry == null)
          return false;
        else if (String.Equals(entry, "yes", StringComparison.OrdinalIgnoreCase))
          return true;
        else
          return false;
      });

      // Runs after the empty check, so the extension has at least one character; "mp3" becomes
      // ".mp3" and ".ogg" stays as is.
      if (!OutputExtension.StartsWith('.'))
        OutputExtension = "." + OutputExtension;

      this.additionalEnvironmentVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      foreach (var entry in section) {
        if (!entry.Key.StartsWith("env[", StringComparison.OrdinalIgnoreCase) || !entry.Key.EndsWith(']'))
          continue;

        // Strips the four-character "env[" prefix and the closing bracket: "env[MY_VAR]" has
        // length 11, so Substring(4, 6) yields "MY_VAR".
        var key = entry.Key.Substring(4, entry.Key.Length - 5);
        additionalEnvironmentVariables[key] = entry.Value;
      }
    }

    private string FindExecutableFullPath()
    {
      var pStart = Shell.CreateProcessStartInfo(Runtime.IsRunningOnWindows ? "where" : "which", ExecutableFile); // search PATH

      pStart.CreateNoWindow = true;

      foreach (var env in AdditionalEnvironmentVariables) {
        // Values are expanded here, at lookup time, not when the section is loaded.
        pStart.EnvironmentVariables[env.Key] = Environment.ExpandEnvironmentVariables(env.Value);
      }

      pStart.RedirectStandardOutput = true;

      using (var process = Process.Start(pStart)) {
        try {
          // Splitting on both '\r' and '\n' handles either line-ending style; when several matches
          // are listed, the first line wins.
          string executableFullPath = process.StandardOutput.ReadToEnd().Split('\r', '\n')[0].Trim(); // the first found

          // Output has already been read to the end, so this only waits up to one second for exit
          // before killing the process.
          if (!process.WaitForExit(1000))
            process.Kill();

          // Rejects empty output or any error text the lookup command prints when nothing matches.
          if (File.Exists(executableFullPath))
            return executableFullPath;
          else
            return null;
        }
        catch (Exception ex) {
          Console.Error.WriteLine(ex);
          return null;
        }
      }
    }

    public bool GetExecutableFullPathAndVersion(out string executableFullPath, out FileVersionInfo versionInfo)
    {
      // versionInfo stays null and the method returns false when no executable file is found.
      executableFullPath = FindExecutableFullPath();
      versionInfo = null;

      if (string.IsNullOrEmpty(executableFullPath))
        return false;

      versionInfo = FileVersionInfo.GetVersionInfo(executableFullPath);

      return true;
    }

    public override string ToString()
    {
      return this.Name;
    }
  }
}
