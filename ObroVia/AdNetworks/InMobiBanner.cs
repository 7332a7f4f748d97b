/*
 * Creates a banner by passing the placement, position, width, height, refresh interval, preload
 * flag and listener to the bridge's createBanner through csjo, then wraps the result as a
 * StandardBanner.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InMobiBanner : StandardBanner {
    public InMobiBanner(
      long placementId, bool isTopBanner,
      Size size, int refreshInterval,
      bool preloadBanner, InMobiAdListener listener
    ) : base(InMobiBridge.klass.csjo(
      "createBanner", placementId, isTopBanner, size.width, size.height, refreshInterval, preloadBanner, listener
    )) {}
  }
}
