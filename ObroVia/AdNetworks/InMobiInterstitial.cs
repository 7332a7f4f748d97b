/*
 * Builds the Java interstitial through the bridge's createInterstitial, using the placement id and
 * listener, and wraps it as a StandardInterstitial.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InMobiInterstitial : StandardInterstitial {
    public InMobiInterstitial(long placementId, InMobiAdListener listener) : base(
      InMobiBridge.klass.csjo("createInterstitial", placementId, listener)
    ) {}
  }
}
