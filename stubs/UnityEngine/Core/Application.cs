// Stand-in for UnityEngine.Application: a desktop player; OpenURL only records the address.
using System;
using System.IO;

namespace UnityEngine {
  public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

  public static class Application {
    public static bool isEditor => false;
    public static bool isPlaying => true;
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    public static int targetFrameRate { get; set; } = -1;
    public static string lastOpenedUrl { get; private set; }
    public static void OpenURL(string url) => lastOpenedUrl = url;

    /// <summary>The folder PlayerPrefs and caches are kept in: $GAME_DATA_DIR, or a folder under the user's data folder.</summary>
    public static string persistentDataPath {
      get {
        var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        if (string.IsNullOrEmpty(dir))
          dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "kids-racing");
        Directory.CreateDirectory(dir);
        return dir;
      }
    }
  }
}
