// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): no fill unless a test sets Advertisement.testFill.
using System;

namespace UnityEngine.Advertisements {
  public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }
  public enum ShowResult { Failed, Skipped, Finished }

  public class ShowOptions {
    public Action<ShowResult> resultCallback { get; set; }
  }

  public static class Advertisement {
    public static bool testFill;
    static bool initialized;

    public static void Initialize(string gameId, bool testMode = false) => initialized = true;
    public static bool IsReady(string placementId) => initialized && testFill;
    public static PlacementState GetPlacementState(string placementId) =>
      !initialized ? PlacementState.NotAvailable : testFill ? PlacementState.Ready : PlacementState.NoFill;
    /// <summary>
    /// Calls back at once and shows nothing; the real SDK calls back once the ad closes.
    /// </summary>
    public static void Show(string placementId, ShowOptions showOptions) =>
      showOptions?.resultCallback?.Invoke(IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed);
  }
}
