/*
 * Reports the platform: Mono is detected once, at type initialization, by looking up the
 * Mono.Runtime type, and Windows is detected on each call from the OS platform ID.
 */
using System;

namespace Selraren {
  public static class Runtime {
    private static readonly bool isRunningOnMono = Type.GetType("Mono.Runtime") != null;

    public static bool IsRunningOnMono {
      get { return isRunningOnMono; }
    }

    public static bool IsRunningOnWindows {
      get {
        switch (Environment.OSVersion.Platform) {
          case PlatformID.Win32NT:
          case PlatformID.Win32Windows:
          case PlatformID.Win32S:
          case PlatformID.WinCE:
            return true;
          default:
            return false;
        }
      }
    }
  }
}
