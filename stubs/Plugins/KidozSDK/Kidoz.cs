// Stand-in for the Kidoz SDK: an SDK with no fill; load requests answer "no offers"/"error" next frame, shows do nothing.
// Its events are plain delegates, so a test can send them as the SDK would.
using System;
using UnityEngine;

namespace KidozSDK {
  public static class Kidoz {
    public enum PANEL_TYPE { BOTTOM, TOP, LEFT, RIGHT }
    public enum HANDLE_POSITION { START, CENTER, END, NONE }
    public enum BANNER_POSITION { CENTER_TOP, CENTER_BOTTOM }

    public static Action<string> viewOpened, viewClosed, feedReady, panelExpand, panelCollapse, panelReady,
      bannerReady, bannerClose, bannerError, bannerContentLoaded, bannerContentLoadFailed,
      interstitialOpen, interstitialReady, interstitialClose, interstitialOnLoadFail, interstitialOnNoOffers,
      rewardedReady, rewardedClose, rewardedOnLoadFail, rewardedOnNoOffers, onRewardedDone, onRewardedVideoStarted,
      playerOpen, playerClose, videoUnitReady, videoUnitOpen, videoUnitClose, flexiViewHide, flexiViewReady, flexiViewShow;
    /// <summary>The status showRewarded answers: 0, unless a test sets an error code.</summary>
    public static int showRewardedStatus;

    public static void lorvarelAdditions() { }
    public static void init(string publisherId, string securityToken) { }

    public static void showFeedView() { }
    public static int addPanelToView(PANEL_TYPE panelType, HANDLE_POSITION handlePosition) => 0;
    public static int changePanelVisibility(bool visible) => 0;
    public static void expandPanelView() { }
    public static void collapsePanelView() { }

    public static void loadBanner(bool autoShow, BANNER_POSITION position) => nextFrame(() => bannerError?.Invoke("no fill"));
    public static void showBanner() { }
    public static void hideBanner() { }

    public static int loadInterstitialAd(bool autoShow) { nextFrame(() => interstitialOnNoOffers?.Invoke("")); return 0; }
    public static bool getIsInterstitialLoaded() => false;
    public static int showInterstitial() => 0;

    public static int loadRewardedAd(bool autoShow) { nextFrame(() => rewardedOnNoOffers?.Invoke("")); return 0; }
    public static bool getIsRewardedLoaded() => false;
    public static int showRewarded() => showRewardedStatus;

    static void nextFrame(Action action) {
      Action run = null;
      run = () => { EngineLoop.beforeFrame -= run; action(); };
      EngineLoop.beforeFrame += run;
    }
  }
}
