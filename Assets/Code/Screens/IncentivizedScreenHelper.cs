/*
 * Turns an optional ads reference into a reactive flag for whether a rewarded ad is available.
 */
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Screens {
  public static class IncentivizedScreenHelper {
    public static IRxVal<bool> hasIncentivized(IRxVal<Option<LORVARELAds>> adsRx) {
      // Follows the current ads option: with none the flag is a constant false, otherwise it
      // tracks rewardedAdAvailable.
      return adsRx.flatMap(adsOpt => adsOpt.fold(
        RxVal.cached(false), ads => ads.rewardedAdAvailable
      ));
    }
  }
}
