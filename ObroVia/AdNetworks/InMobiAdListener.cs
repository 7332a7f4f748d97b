/*
 * Receives ad callbacks for one ad placement and re-raises each one as a C# event that the ad
 * network code subscribes to. The interface name handed to BaseAdListener fixes which callbacks it
 * can receive. Each private on... method is named after a callback and passes the matching event
 * to invoke. onAdLoadFailed also turns the raw integer status into StatusCode before raising
 * adLoadFailed.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InMobiAdListener : BaseAdListener {
    /// <summary>
    /// The integer from onAdLoadFailed is cast straight to this enum, so member order is the
    /// numbering the other side must use: 0 is NETWORK_UNREACHABLE and 8 is EARLY_REFRESH_REQUEST.
    /// </summary>
    public enum StatusCode {
      NETWORK_UNREACHABLE,
      NO_FILL,
      REQUEST_INVALID,
      REQUEST_PENDING,
      REQUEST_TIMED_OUT,
      INTERNAL_ERROR,
      SERVER_ERROR,
      AD_ACTIVE,
      EARLY_REFRESH_REQUEST
    }

    public InMobiAdListener() : base("com.lorvarel.inmobi.IUnityAdListener") {}

    #region Callbacks

    public event Action adRewardActionCompleted;
    void onAdRewardActionCompleted() { invoke(() => adRewardActionCompleted); }
    public event Action adDisplayed;
    void onAdDisplayed() { invoke(() => adDisplayed); }
    public event Action adDismissed;
    void onAdDismissed() { invoke(() => adDismissed); }
    public event Action adInteraction;
    void onAdInteraction() { invoke(() => adInteraction); }
    public event Action adLoadSucceeded;
    void onAdLoadSucceeded() { invoke(() => adLoadSucceeded); }
    public event Act<StatusCode, string> adLoadFailed;
    /// <summary>
    /// The cast does not check its range, so a status of 9 or more arrives as an unnamed StatusCode
    /// and never throws.
    /// </summary>
    void onAdLoadFailed(int status, string statusMessage) { invoke(() => adLoadFailed, (StatusCode) status, statusMessage); }
    public event Action userLeftApplication;
    void onUserLeftApplication() { invoke(() => userLeftApplication); }
    public event Action adDisplayFailed;
    void onAdDisplayFailed() { invoke(() => adDisplayFailed); }
    public event Action adWillDisplay;
    void onAdWillDisplay() { invoke(() => adWillDisplay); }
    public event Action adReceived;
    void onAdReceived() { invoke(() => adReceived); }

    #endregion
  }
}
