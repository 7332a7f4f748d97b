/*
 * Builds LoopMe banners through a single shared Java bridge class, which LoopMeInterstitial also
 * uses.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class LoopMeBridge {
    public static readonly AndroidJavaClass klass = new AndroidJavaClass("com.lorvarel.loopme.UnityBridge");
  }

  public class LoopMeBanner : StandardBanner {
    /// <summary>
    /// A missing birth year is sent as a null Java object, and a present one such as 1990 is boxed
    /// as a java.lang.Integer.
    /// </summary>
    public LoopMeBanner(
      string bannerAppKey, bool isTopBanner, Option<LORVARELLib.Data.Gender> gender, 
      Option<int> yearOfBirth, LoopMeAdListener listener
    ) : base(LoopMeBridge.klass.csjo(
      "createBanner", bannerAppKey, isTopBanner, gender.toJava(),
      yearOfBirth.fold((AndroidJavaObject) null, year => new Integer(year)), listener
    )) { }
  }
}
