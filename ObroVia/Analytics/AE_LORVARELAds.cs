/*
 * Describes ad analytics events: show attempts, rewarded-ad button renders and views, interstitial
 * display events, and fallback interstitials. AE_LORVARELAds_TryShowAd is the broadest type. It
 * implements value equality and converts itself for Google Analytics, Firebase, Flurry and the
 * crunchy payload, each with its own key names and field set. The other classes only build a
 * CrunchyData, or, for the fallback interstitial, a CrunchyData and Firebase parameters. Several
 * events use the ad format string as the crunchy event name and tell rewarded events apart with a
 * "kind" value from AE_LORVARELAds_Rewarded_Kind.
 */
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>
  /// Records an attempt to show an ad of a given format on a screen; filledWith is None when no
  /// network filled the request.
  /// </summary>
  public class AE_LORVARELAds_TryShowAd :
    IConvertableToGAEvent, ICrunchyEvent, IFirebaseEvent, IFlurryEvent, System.IEquatable<AE_LORVARELAds_TryShowAd>
  {
    public readonly AdFormat format;
    public readonly string analyticsScreenName;
    public readonly Option<AdNetwork> filledWith;

    public string eventName { get { return "tlpads_try_show_ad"; } }

    /// <summary>
    /// Value equality over format, screen name and filledWith; string.Equals treats two null screen
    /// names as equal.
    /// </summary>
    public bool Equals(AE_LORVARELAds_TryShowAd other) {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return format == other.format && string.Equals(analyticsScreenName, other.analyticsScreenName) && filledWith.Equals(other.filledWith);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // An exact runtime type match is required, so an instance of a derived type never equals a
      // base instance.
      if (obj.GetType() != GetType()) return false;
      return Equals((AE_LORVARELAds_TryShowAd) obj);
    }

    /// <summary>
    /// Combines the three fields with multiply-by-397 and XOR; a null screen name contributes 0,
    /// consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = (int) format;
        hashCode = (hashCode*397) ^ (analyticsScreenName != null ? analyticsScreenName.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ filledWith.GetHashCode();
        return hashCode;
      }
    }

    /// <summary>
    /// Uses object.Equals, so two null operands compare equal and a single null compares unequal
    /// without a NullReferenceException.
    /// </summary>
    public static bool operator ==(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) {
      return object.Equals(left, right);
    }

    public static bool operator !=(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) {
      return !object.Equals(left, right);
    }

    public AE_LORVARELAds_TryShowAd(AdFormat format, string analyticsScreenName, Option<AdNetwork> filledWith) {
      this.format = format;
      this.analyticsScreenName = analyticsScreenName;
      this.filledWith = filledWith;
    }

    /// <summary>
    /// Category is the event name, action is the format string, and the label is the filling
    /// network's name or "no-fill".
    /// </summary>
    public GAEvent toGA() {
      return new GAEvent(
        eventName, format.s(AdFormat_.str),
        filledWith.fold("no-fill", network => network.name()));
    }

    /// <summary>
    /// Firebase parameters omit the screen name; filled_with is added only when a network filled
    /// the request.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str).firebaseParam(FirebaseEvent.Trim.Yes))
        .addOptAnd("filled_with", filledWith.map(a => a.name().firebaseParam(FirebaseEvent.Trim.Yes)));
    }
    
    /// <summary>
    /// Unlike the Firebase version, Flurry parameters include the screen name.
    /// </summary>
    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str))
        .addAnd("screen", analyticsScreenName)
        .addOptAnd("filled_with", filledWith.map(a => a.name()));
    }

    /// <summary>
    /// The crunchy event name is the format string itself. The "kind" key is added only for
    /// Rewarded, with the ButtonClicked value, so other formats carry only ad-network and screen.
    /// </summary>
    public CrunchyData crunchy {
      get { return new CrunchyData(
        format.s(AdFormat_.str),
        new Dictionary<string, string> {
          { "ad-network", filledWith.s(CrunchyHelpers.networkOptStr) },
          { "screen", analyticsScreenName },
        }.addOptAnd("kind", (format == AdFormat.Rewarded).opt(
          AE_LORVARELAds_Rewarded_Kind.ButtonClicked.asStr()
        ))
      ); }
    }
  };

  /// <summary>
  /// No specific network is known at render time, so "ad-network" holds "some" or "none" depending
  /// on whether an ad is available.
  /// </summary>
  public class AE_LORVARELAds_IncentivizedButtonRender : ICrunchyEvent, IAnalyticsEvent {
    public readonly bool adAvailable;
    public readonly string screenName;

    public AE_LORVARELAds_IncentivizedButtonRender(bool adAvailable, string screenName) {
      this.adAvailable = adAvailable;
      this.screenName = screenName;
    }

    public CrunchyData crunchy {
      get { return new CrunchyData(
        AdFormat.Rewarded.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", adAvailable ? "some" : "none"),
          F.kv("kind", AE_LORVARELAds_Rewarded_Kind.ButtonRendered.asStr()),
          F.kv("screen", screenName)
        )
      ); }
    }
  }

  /// <summary>
  /// Interstitial event for a known network; evt says which display event occurred.
  /// </summary>
  public class AE_LORVARELAds_InterstitialDisplayed : ICrunchyEvent, IAnalyticsEvent {
    public readonly AdNetwork network;
    public readonly string screenName;
    public readonly AdEvent evt;

    public AE_LORVARELAds_InterstitialDisplayed(AdNetwork network, string screenName, AdEvent evt) {
      this.network = network;
      this.screenName = screenName;
      this.evt = evt;
    }

    public CrunchyData crunchy {
      get { return new CrunchyData(
        AdFormat.Interstitial.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", network.name()),
          F.kv("screen", screenName),
          F.kv("event", evt.asStr())
        )
      ); }
    }
  }

  public class AE_LORVARELAds_IncentivizedView : ICrunchyEvent, IAnalyticsEvent {
    public readonly AdNetwork network;
    public readonly bool fullView;
    public readonly string screenName;

    public AE_LORVARELAds_IncentivizedView(AdNetwork network, bool fullView, string screenName) {
      this.network = network;
      this.fullView = fullView;
      this.screenName = screenName;
    }

    /// <summary>
    /// fullView chooses between the FullView and PartialView kinds; the event name is shared with
    /// the other rewarded events.
    /// </summary>
    public CrunchyData crunchy {
      get { return new CrunchyData(
        AdFormat.Rewarded.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", network.name()),
          F.kv("kind", fullView ? AE_LORVARELAds_Rewarded_Kind.FullView.asStr() : AE_LORVARELAds_Rewarded_Kind.PartialView.asStr()),
          F.kv("screen", screenName)
        )
      ); }
    }
  }

  public class AE_LORVARELAds_FallbackInterstitial :
    ICrunchyEvent, IFirebaseEvent
  {
    public enum Kind : byte { Shown, Clicked }

    public static class Kind_ {
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Shown: return "shown";
          case Kind.Clicked: return "clicked";
          // Unlike the other Kind mappings here, an unlisted value throws
          // ArgumentOutOfRangeException instead of calling F.matchErr.
          default: throw new System.ArgumentOutOfRangeException("k", k, null);
        }
      });
    }

    private readonly Kind kind;
    private readonly string bundleIndentifier;

    public AE_LORVARELAds_FallbackInterstitial(Kind kind, string bundleIndentifier) {
      this.kind = kind;
      this.bundleIndentifier = bundleIndentifier;
    }

    public CrunchyData crunchy { get {
      return new CrunchyData(
        "fallback-interstitial",
        ImmutableArray.Create(
          F.kv("kind", kind.s(Kind_.str)),
          F.kv("app-id", bundleIndentifier)));
    }}

    public string eventName { get { return "fallback_interstitial"; } }
    /// <summary>
    /// kind is passed with Trim.Yes, but the bundle identifier uses Trim.No.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() => FirebaseEvent.createEmptyParams()
      .addAnd("kind", kind.s(Kind_.str).firebaseParam(FirebaseEvent.Trim.Yes))
      .addAnd("bundle_identifier", bundleIndentifier.firebaseParam(FirebaseEvent.Trim.No));
  }
}
