// Stand-in for com.beltelor.LORVARELLib.Utilities.AppUtils: the platform the game is built for, as the player reports it.
using UnityEngine;

namespace com.beltelor.LORVARELLib.Utilities {
  public enum AppTargetPlatform { Android, Standalone }

  public static class AppUtils {
    public static AppTargetPlatform targetPlatform =>
      Application.platform == RuntimePlatform.Android ? AppTargetPlatform.Android : AppTargetPlatform.Standalone;
  }
}
