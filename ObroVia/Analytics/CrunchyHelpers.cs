/*
 * Turns analytics values into short strings sent with events. An optional ad network becomes its
 * name, or "none" when absent. A rewarded-ad event kind becomes a lowercase hyphenated label.
 */
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public static class CrunchyHelpers {
    public static readonly Str<Option<AdNetwork>> networkOptStr =
      new Str.LambdaStr<Option<AdNetwork>>(o => o.fold("none", n => n.name()));
  }

  public enum AE_LORVARELAds_Rewarded_Kind : byte { ButtonClicked, ButtonRendered, FullView, PartialView }

  public static class AE_LORVARELAds_Rewarded_Kind_ {
    public static string asStr(this AE_LORVARELAds_Rewarded_Kind kind) {
      switch (kind) {
        case AE_LORVARELAds_Rewarded_Kind.ButtonClicked: return "button-clicked";
        case AE_LORVARELAds_Rewarded_Kind.ButtonRendered: return "button-rendered";
        case AE_LORVARELAds_Rewarded_Kind.FullView: return "full-view";
        case AE_LORVARELAds_Rewarded_Kind.PartialView: return "partial-view";
        // Only reached for a value outside the four named members, such as a byte cast to the
        // enum; the enum's name and the value's text are handed to F.matchErr.
        default: return F.matchErr<string>(nameof(AE_LORVARELAds_Rewarded_Kind), kind.ToString());
      }
    }
  }
}
