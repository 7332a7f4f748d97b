/*
 * Creates a LoopMe interstitial from an app key through the shared bridge class and passes the
 * listener along.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;

namespace com.beltelor.ObroVia.AdNetworks {
  public class LoopMeInterstitial : StandardInterstitial {
    public LoopMeInterstitial(string appKey, LoopMeAdListener listener) : base(
      LoopMeBridge.klass.csjo("createInterstitial", appKey, listener)
    ) { } 
  }
}
