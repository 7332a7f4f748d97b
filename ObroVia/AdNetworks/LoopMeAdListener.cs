/*
 * Turns callbacks from the LoopMe Java listener interface named in the constructor into C# events
 * that ad code can subscribe to. Each private callback hands the base class's invoke a lambda that
 * reads its event, so the subscribers are looked up when the callback runs. Only the load failure
 * carries data, and it passes its status message on.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks {
  public class LoopMeAdListener : BaseAdListener {
    public LoopMeAdListener() : base("com.lorvarel.loopme.IUnityAdListener") { }

    public event Action adRewardActionCompleted, adDisplayed, adDismissed, adInteraction, adLoadSucceeded, userLeftApplication, onExpire;
    public event Act<string> adLoadFailed;

    // Java interface

    [UsedImplicitly]
    private void onAdRewardActionCompleted() { 
      invoke(() => adRewardActionCompleted); 
    }

    [UsedImplicitly]
    private void onAdDisplayed() { 
      invoke(() => adDisplayed); 
    }

    [UsedImplicitly]
    private void onAdDismissed() { 
      invoke(() => adDismissed); 
    }

    [UsedImplicitly]
    private void onAdInteraction() { 
      invoke(() => adInteraction); 
    }

    [UsedImplicitly]
    private void onAdLoadSucceeded() { 
      invoke(() => adLoadSucceeded); 
    }

    [UsedImplicitly]
    private void onAdLoadFailed(string statusMessage) =>
      invoke(() => adLoadFailed, statusMessage);

    [UsedImplicitly]
    private void onUserLeftApplication() {
      invoke(() => userLeftApplication);
    }

    /// <summary>
    /// The Java callback onAdExpire raises the C# event named onExpire.
    /// </summary>
    [UsedImplicitly]
    private void onAdExpire() {
      invoke(() => onExpire);
    }
  }
}
