/*
 * Holds read-only settings records for each ad network and for the interstitial, rewarded and
 * offerwall layers. It also has small parsers that turn config strings into enum values. Each
 * record gets its readonly fields once from its constructor, and its ToString prints a bracketed
 * "Name[field: value, ...]" list for logs. Values flow one way: parsers such as
 * AmazonAdSize_.parser, InneractiveInterstitialSkip.parse and OfferwallEntry.parser turn config
 * input into arguments for these constructors, and afterwards the fields can only be read, never
 * reassigned. KidozCfg, MobFoxCfg, OfferwallEntry and AdId define value equality with matching
 * hash codes.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static com.beltelor.LORVARELLib.Configuration.Config;
using static com.beltelor.LORVARELLib.Configuration.ConfigExts;

namespace com.beltelor.ObroVia.Configuration {
  // ReSharper disable InconsistentNaming
  public struct EpomCfg {
    /// <summary>
    /// Being a struct, default(EpomCfg) has null keys and URL, a zero refresh interval and both
    /// flags false. Because the fields are readonly, only the constructor can give them other
    /// values.
    /// </summary>
    public readonly string bannerPlacementKey;
    public readonly string interstitialPlacementKey;
    public readonly string adServerUrl;
    public readonly int bannerRefreshIntervalInSeconds;
    public readonly bool isChildrenDirected;
    public readonly bool isFamilyDirected;

    public EpomCfg(
      string bannerPlacementKey,
      string interstitialPlacementKey,
      string adServerUrl,
      int bannerRefreshIntervalInSeconds,
      bool isChildrenDirected,
      // https://epom.com/blog/art-of-advertising/how-to-advertise-to-kids-without-breaking-the-law
      bool isFamilyDirected
    ) {
      this.bannerPlacementKey = bannerPlacementKey;
      this.interstitialPlacementKey = interstitialPlacementKey;
      this.adServerUrl = adServerUrl;
      this.bannerRefreshIntervalInSeconds = bannerRefreshIntervalInSeconds;
      this.isChildrenDirected = isChildrenDirected;
      this.isFamilyDirected = isFamilyDirected;
    }

    public override string ToString() {
      // Concatenates one "name: value, " piece per field, so the output ends in ", ]".
      // string.Format writes a null string field as empty text rather than throwing.
      return string.Format("{0}[", "EpomCfg") + string.Format("{0}: {1}, ", "bannerPlacementKey", this.bannerPlacementKey) + string.Format("{0}: {1}, ", "interstitialPlacementKey", this.interstitialPlacementKey) + string.Format("{0}: {1}, ", "adServerUrl", this.adServerUrl) + string.Format("{0}: {1}, ", "bannerRefreshIntervalInSeconds", this.bannerRefreshIntervalInSeconds) + string.Format("{0}: {1}, ", "isChildrenDirected", this.isChildrenDirected) + string.Format("{0}: {1}, ", "isFamilyDirected", this.isFamilyDirected) + "]";
    }
  }

  public struct InMobiCfg {
    public readonly string accountId;
    public readonly long bannerPlacementId;
    public readonly long interstitialPlacementId;
    public readonly long rewardedPlacementId;
    public readonly int bannerRefreshInterval;
    /// <summary>
    /// Top and bottom banner positions each get their own Size, stored exactly as passed in.
    /// </summary>
    public readonly Size topBannerSize;
    public readonly Size bottomBannerSize;
    public readonly bool preloadBanner;

    public InMobiCfg(
      string accountId,
      long bannerPlacementId,
      long interstitialPlacementId,
      long rewardedPlacementId,
      int bannerRefreshInterval,
      Size topBannerSize,
      Size bottomBannerSize,
      bool preloadBanner
    ) {
      this.accountId = accountId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.topBannerSize = topBannerSize;
      this.bottomBannerSize = bottomBannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() {
      // Fields print in a different order from their declaration: the two sizes come right after
      // accountId, ahead of the placement ids. The last entry has no trailing comma.
      return string.Format("{0}[", "InMobiCfg") + string.Format("{0}: {1}, ", "accountId", this.accountId) + string.Format("{0}: {1}, ", "topBannerSize", this.topBannerSize) + string.Format("{0}: {1}, ", "bottomBannerSize", this.bottomBannerSize) + string.Format("{0}: {1}, ", "bannerPlacementId", this.bannerPlacementId) + string.Format("{0}: {1}, ", "bannerRefreshInterval", this.bannerRefreshInterval) + string.Format("{0}: {1}, ", "interstitialPlacementId", this.interstitialPlacementId) + string.Format("{0}: {1}", "rewardedPlacementId", this.rewardedPlacementId) + "]";
    }
  }

  public struct LoopMeCfg {
    public readonly string bannerAppKey;
    public readonly string interstitialAppKey;
    public readonly string rewardedAppKey;

    public LoopMeCfg(
      string bannerAppKey,
      string interstitialAppKey,
      string rewardedAppKey
    ) {
      this.bannerAppKey = bannerAppKey;
      this.interstitialAppKey = interstitialAppKey;
      this.rewardedAppKey = rewardedAppKey;
    }

    public override string ToString() {
      return string.Format("{0}[", "LoopMeCfg") + string.Format("{0}: {1}, ", "bannerAppKey", this.bannerAppKey) + string.Format("{0}: {1}, ", "interstitialAppKey", this.interstitialAppKey) + string.Format("{0}: {1} ", "rewardedAppKey", this.rewardedAppKey) + "]";
    }
  }

  /// <summary>
  /// Holds exactly eight values of one type A in the fixed fields _1 to _8. As a class it is a
  /// reference type, so copies of a variable share one instance, and the variable itself can be
  /// null.
  /// </summary>
  public class LoopMes<A> {
    public readonly A _1;
    public readonly A _2;
    public readonly A _3;
    public readonly A _4;
    public readonly A _5;
    public readonly A _6;
    public readonly A _7;
    public readonly A _8;

    public LoopMes(
      A _1,
      A _2,
      A _3,
      A _4,
      A _5,
      A _6,
      A _7,
      A _8
    ) {
      this._1 = _1;
      this._2 = _2;
      this._3 = _3;
      this._4 = _4;
      this._5 = _5;
      this._6 = _6;
      this._7 = _7;
      this._8 = _8;
    }

    public override string ToString() {
      // Each element goes through string.Format, which calls the element's own ToString. With A =
      // LoopMeCfg, for example, eight "LoopMeCfg[...]" strings nest inside "LoopMes[...]".
      return string.Format("{0}[", "LoopMes") + string.Format("{0}: {1}, ", "_1", this._1) + string.Format("{0}: {1}, ", "_2", this._2) + string.Format("{0}: {1}, ", "_3", this._3) + string.Format("{0}: {1}, ", "_4", this._4) + string.Format("{0}: {1}, ", "_5", this._5) + string.Format("{0}: {1}, ", "_6", this._6) + string.Format("{0}: {1}, ", "_7", this._7) + string.Format("{0}: {1}", "_8", this._8) + "]";
    }
  }

  public struct AmazonCfg {
    public readonly string appKey;
    public readonly AmazonAdSize bannerSize;
    public readonly bool preloadBanners;

    public AmazonCfg(string appKey, AmazonAdSize bannerSize, bool preloadBanners) {
      this.appKey = appKey;
      this.bannerSize = bannerSize;
      this.preloadBanners = preloadBanners;
    }

    public override string ToString() {
      return string.Format("{0}[", "AmazonCfg") + string.Format("{0}: {1}, ", "appKey", this.appKey) + string.Format("{0}: {1}, ", "bannerSize", this.bannerSize) + string.Format("{0}: {1}, ", "preloadBanners", this.preloadBanners) + "]";
    }
  }

  public static class AmazonAdSize_ {
    /// <summary>
    /// The match is exact and case-sensitive, because a C# string switch compares ordinally.
    /// "320x50" gives Some(SIZE_320x50), while "320X50", " 320x50" or null fall to default and give
    /// None.
    /// </summary>
    public static Option<AmazonAdSize> parse(string size) {
      switch (size) {
        case "320x50":
          return AmazonAdSize.SIZE_320x50.some();
        case "300x250":
          return AmazonAdSize.SIZE_300x250.some();
        case "600x90":
          return AmazonAdSize.SIZE_600x90.some();
        case "728x90":
          return AmazonAdSize.SIZE_728x90.some();
        case "1024x50":
          return AmazonAdSize.SIZE_1024x50.some();
        // The two auto modes use word spellings instead of dimensions: "auto_scale_width" selects
        // SIZE_AUTO and "auto_no_scale" selects SIZE_AUTO_NO_SCALE.
        case "auto_scale_width":
          return AmazonAdSize.SIZE_AUTO.some();
        case "auto_no_scale":
          return AmazonAdSize.SIZE_AUTO_NO_SCALE.some();
        default:
          return Option<AmazonAdSize>.None;
      }
    }

    /// <summary>
    /// Chains parse after the library's stringParser with flatMap: the value is first read as a
    /// string, then passed to parse. Its None result covers every spelling not listed in the
    /// switch.
    /// </summary>
    public static Parser<AmazonAdSize> parser = stringParser.flatMap(parse);
  }

  public struct MediaBrixCfg {
    public readonly string appId;
    public readonly string interstitialId;
    public readonly string rewardedId;

    public MediaBrixCfg(
      string appId,
      string interstitialId,
      string rewardedId
    ) {
      this.appId = appId;
      this.interstitialId = interstitialId;
      this.rewardedId = rewardedId;
    }

    public override string ToString() {
      // Unlike EpomCfg, the last field has no trailing separator, giving "MediaBrixCfg[appId: ...,
      // interstitialId: ..., rewardedId: ...]".
      return string.Format("{0}[", "MediaBrixCfg") + string.Format("{0}: {1}, ", "appId", this.appId) + string.Format("{0}: {1}, ", "interstitialId", this.interstitialId) + string.Format("{0}: {1}", "rewardedId", this.rewardedId) + "]";
    }
  }

  public struct InneractiveCfg {
    public readonly string bannerAppId;
    public readonly string interstitialAppId;
    public readonly int bannerRefreshInterval;
    /// <summary>
    /// keywords is an Option, so an absent value is None rather than null. The two app ids stay
    /// plain strings.
    /// </summary>
    public readonly Option<string> keywords;
    public readonly bool isPortrait;
    public readonly bool preloadBanner;
    public readonly InneractiveInterstitialSkip.Mode skipMode;

    /// <summary>
    /// Parameters put skipMode before preloadBanner, the reverse of the field declarations.
    /// Positional callers must follow this signature; both parameters come after isPortrait.
    /// </summary>
    public InneractiveCfg(
      string bannerAppId,
      string interstitialAppId,
      int bannerRefreshInterval,
      Option<string> keywords,
      bool isPortrait,
      InneractiveInterstitialSkip.Mode skipMode,
      bool preloadBanner) {
      this.bannerAppId = bannerAppId;
      this.interstitialAppId = interstitialAppId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.keywords = keywords;
      this.isPortrait = isPortrait;
      this.skipMode = skipMode;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() {
      return string.Format("{0}[", "InneractiveCfg") + string.Format("{0}: {1}, ", "bannerAppId", this.bannerAppId) + string.Format("{0}: {1}, ", "interstitialAppId", this.interstitialAppId) + string.Format("{0}: {1}, ", "bannerRefreshInterval", this.bannerRefreshInterval) + string.Format("{0}: {1}, ", "keywords", this.keywords) + string.Format("{0}: {1}, ", "isPortrait", this.isPortrait) + string.Format("{0}: {1}, ", "skipMode", this.skipMode) + string.Format("{0}: {1}", "preloadBanner", this.preloadBanner) + "]";
    }

    public enum Gender {
      MALE,
      FEMALE
    }
  }

  public static class InneractiveInterstitialSkip {
    /// <summary>
    /// Unlike AmazonAdSize_.parse, this never returns an empty result. Only the four lowercase
    /// spellings are recognised. Any other input, such as "MinTime", "min_time" or null, is logged
    /// and mapped to Mode.Default.
    /// </summary>
    public static InneractiveInterstitialSkip.Mode parse(string s) {
      switch (s) {
        case "default":
          return Mode.Default;
        case "min-time":
          return Mode.MinTime;
        case "immediately":
          return Mode.Immediately;
        case "disabled":
          return Mode.Disabled;
        default:
          // Log.isError is checked first, so the interpolated message is built only when error
          // logging is on. The fallback to Default happens either way.
          if (Log.isError) Log.error($"{s} could not be parsed to {nameof(Mode)} at {nameof(InneractiveInterstitialSkip)}. Setting to {nameof(Mode.Default)}");
          return Mode.Default;
      }
    }

    /// <summary>
    /// Default is also the result for unparseable input. A Default value can therefore come from
    /// the "default" spelling or from an unrecognised string.
    /// </summary>
    public enum Mode {
      Default,
      MinTime,
      Immediately,
      Disabled
    }
  }

  public struct MoPubCfg {
    public readonly string bannerAdId;
    /// <summary>
    /// Each ad kind keeps a phone id and a tablet id side by side. This struct only stores both and
    /// holds no logic for choosing between them.
    /// </summary>
    public readonly string tabletBannerAdId;
    public readonly string interstitialAdId;
    public readonly string tabletInterstitialAdId;
    public readonly string rewardedAdId;
    public readonly string tabletRewardedAdId;
    public readonly bool preloadBanners;

    public MoPubCfg(
      string bannerAdId, string tabletBannerAdId, string interstitialAdId, string tabletInterstitialAdId,
      string rewardedAdId, string tabletRewardedAdId, bool preloadBanners)
    {
      this.bannerAdId = bannerAdId;
      this.tabletBannerAdId = tabletBannerAdId;
      this.interstitialAdId = interstitialAdId;
      this.tabletInterstitialAdId = tabletInterstitialAdId;
      this.rewardedAdId = rewardedAdId;
      this.tabletRewardedAdId = tabletRewardedAdId;
      this.preloadBanners = preloadBanners;
    }

    public override string ToString() {
      return string.Format("{0}[", "MoPubCfg") + string.Format("{0}: {1}, ", "bannerAdId", this.bannerAdId) + string.Format("{0}: {1}, ", "tabletBannerAdId", this.tabletBannerAdId) + string.Format("{0}: {1}, ", "interstitialAdId", this.interstitialAdId) + string.Format("{0}: {1}, ", "tabletInterstitialAdId", this.tabletInterstitialAdId) + string.Format("{0}: {1}", "preloadBanners", this.preloadBanners) + "]";
    }
  }

  public struct KidozCfg {
    public readonly string publisherID;
    public readonly string securityToken;
    /// <summary>
    /// sdkButton and moreExpensiveThanBanner take part in Equals and GetHashCode together with the
    /// two strings.
    /// </summary>
    public readonly KidozCfg.SdkButton sdkButton;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public KidozCfg(
      string publisherId,
      string securityToken,
      KidozCfg.SdkButton sdkButton,
      OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner)
    {
      this.publisherID = publisherId;
      this.securityToken = securityToken;
      this.sdkButton = sdkButton;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    /// <summary>
    /// Compares field by field. The static string.Equals(a, b) treats two null ids as equal without
    /// throwing. No == operator is declared, so comparisons between KidozCfg values have to go
    /// through Equals.
    /// </summary>
    public bool Equals(KidozCfg other) {
      // ReSharper disable once SimplifyConditionalTernaryExpression
      return string.Equals(this.publisherID, other.publisherID) && string.Equals(this.securityToken, other.securityToken) && this.sdkButton.Equals(other.sdkButton) && (this.moreExpensiveThanBanner == other.moreExpensiveThanBanner);
    }

    /// <summary>
    /// Returns true only for a boxed KidozCfg with equal fields. Null or any other type returns
    /// false before the unboxing cast.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is KidozCfg && Equals((KidozCfg) obj);
    }

    /// <summary>
    /// Folds the four field hashes with a multiply-by-397-then-XOR step. unchecked lets the
    /// products wrap on overflow instead of throwing in a checked build. Null strings count as 0,
    /// which agrees with Equals treating two nulls as equal.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        int publisherIdHash = this.publisherID != null ? this.publisherID.GetHashCode() : 0;
        // * binds tighter than ^, so this is (publisherIdHash * 397) ^ tokenHash. If publisherID
        // hashed to 1 and securityToken to 5, the result is 397 ^ 5 = 392.
        int credentialsHash = publisherIdHash * 397 ^ (this.securityToken != null ? this.securityToken.GetHashCode() : 0);
        int sdkButtonHash = this.sdkButton.GetHashCode();
        int moreExpensiveThanBannerHash = this.moreExpensiveThanBanner.GetHashCode();
        // The fold order is fixed: credentials, then sdkButton, then moreExpensiveThanBanner.
        // Swapping the order changes every hash value but not correctness.
        int credentialsAndSdkButtonHash = (credentialsHash * 397) ^ sdkButtonHash;
        return (credentialsAndSdkButtonHash * 397) ^ moreExpensiveThanBannerHash;
      }
    }

    public override string ToString() {
      return string.Format("{0}[", "KidozCfg") + string.Format("{0}: {1}, ", "publisherID", this.publisherID) + string.Format("{0}: {1}, ", "securityToken", this.securityToken) + string.Format("{0}: {1}, ", "sdkButton", this.sdkButton) + string.Format("{0}: {1}", "moreExpensiveThanBanner", this.moreExpensiveThanBanner) + "]";
    }

    /// <summary>
    /// A struct with no fields, so every instance is identical and ToString always returns
    /// "GameButton[]".
    /// </summary>
    public struct GameButton {
      public override string ToString() {
        return string.Format("{0}[", "GameButton") + "]";
      }
    }

    public struct SdkButton
    {
      /// <summary>
      /// Both members are enums from KidozSDK.Kidoz. Equality compares them directly, and hashing
      /// uses their integer values.
      /// </summary>
      public readonly global::KidozSDK.Kidoz.PANEL_TYPE panelType;
      public readonly global::KidozSDK.Kidoz.HANDLE_POSITION handlePosition;

      public SdkButton(global::KidozSDK.Kidoz.PANEL_TYPE panelType, global::KidozSDK.Kidoz.HANDLE_POSITION handlePosition) {
        this.panelType = panelType;
        this.handlePosition = handlePosition;
      }

      public bool Equals(KidozCfg.SdkButton other) {
        return this.panelType == other.panelType && this.handlePosition == other.handlePosition;
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is KidozCfg.SdkButton && Equals((KidozCfg.SdkButton) obj);
      }

      public override int GetHashCode() {
        unchecked {
          // Casts both enums to int and combines them. For example, panelType 2 and handlePosition
          // 1 give 2*397 ^ 1 = 794 ^ 1 = 795.
          return ((int) this.panelType * 397) ^ (int) this.handlePosition;
        }
      }

      public override string ToString() {
        return string.Format("{0}[", "SdkButton") + string.Format("{0}: {1}, ", "panelType", this.panelType) + string.Format("{0}: {1} ", "handlePosition", this.handlePosition) + "]";
      }
    }
  }

  /// <summary>
  /// A class, unlike most configs in this file, so it is passed by reference and may be null. It
  /// defines no equality, so two instances with the same ids still compare unequal under ==.
  /// </summary>
  public class AppNextCfg {
    public readonly string bannerId;
    public readonly string interstitialId;
    public readonly string incentivizedId;

    public AppNextCfg(string bannerId, string interstitialId, string incentivizedId){
      this.bannerId = bannerId;
      this.interstitialId = interstitialId;
      this.incentivizedId = incentivizedId;
    }

    public override string ToString() {
      return string.Format("{0}[", "AppNextCfg") + string.Format("{0}: {1}, ", "bannerId", this.bannerId) + string.Format("{0}: {1}, ", "interstitialId", this.interstitialId) + string.Format("{0}: {1}", "incentivizedId", this.incentivizedId) + "]";
    }
  }

  public struct MobFoxCfg : System.IEquatable<MobFoxCfg> {
    public readonly string propertyId;
    public readonly Size bannerSize;
    public readonly bool preloadBanner;

    /// <summary>
    /// Compares all three fields, with bannerSize going through Size.Equals.
    /// </summary>
    public bool Equals(MobFoxCfg other) {
      // ReSharper disable once SimplifyConditionalTernaryExpression
      return string.Equals(this.propertyId, other.propertyId) && this.bannerSize.Equals(other.bannerSize) && this.preloadBanner == other.preloadBanner;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is MobFoxCfg && this.Equals((MobFoxCfg) obj);
    }

    /// <summary>
    /// The hash uses only propertyId and bannerSize. Values that are equal under Equals still hash
    /// alike; two configs that differ only in preloadBanner simply share a hash.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        int propertyIdHash = this.propertyId != null ? this.propertyId.GetHashCode() : 0;
        int bannerSizeHash = this.bannerSize.GetHashCode();
        return (propertyIdHash * 397) ^ bannerSizeHash;
      }
    }

    /// <summary>
    /// == and != delegate to Equals, so they compare by value.
    /// </summary>
    public static bool operator ==(MobFoxCfg left, MobFoxCfg right) {
      return left.Equals(right);
    }

    public static bool operator !=(MobFoxCfg left, MobFoxCfg right) {
      return !left.Equals(right);
    }

    public MobFoxCfg(string propertyId, Size bannerSize, bool preloadBanner) {
      this.propertyId = propertyId;
      this.bannerSize = bannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() {
      return string.Format("{0}[", "MobFoxCfg") + string.Format("{0}: {1}, ", "propertyId", this.propertyId) + string.Format("{0}: {1}, ", "bannerSize", this.bannerSize) + string.Format("{0}: {1}", "preloadBanner", this.preloadBanner) + "]";
    }
  }

  public struct SupersonicCfg {
    public readonly string appKey;
    public readonly string incentivizedName;
    public readonly string videoName;

    public SupersonicCfg(string appKey, string incentivizedName, string videoName) {
        this.appKey = appKey;
        this.incentivizedName = incentivizedName;
        this.videoName = videoName;
    }

    public override string ToString() {
      // Uses string interpolation instead of string.Format but gives the same "Name[field: value,
      // ...]" shape. The final field has no trailing comma.
      return $"SupersonicCfg["
         + $"appKey: {appKey}, "
         + $"incentivizedName: {incentivizedName}, "
         + $"videoName: {videoName}]"
      ;
    }
  }

  public class SmaatoCfg {
    public readonly int publisherId;
    public readonly int bannerAdSpaceId;
    public readonly int interstitialAdSpaceId;
    public readonly int videoAdSpaceId;

    /// <summary>
    /// The keyword list and search query are Option values, where None means the setting is absent.
    /// </summary>
    public readonly Option<string> bannerKeywordList;
    public readonly Option<string> bannerSearchQuery;
    public readonly bool bannerEnableCoppa;
    public readonly bool preloadBanner;
    /// <summary>
    /// Declared uint, so a negative reload frequency cannot be stored, and converting from an int
    /// needs an explicit cast.
    /// </summary>
    public readonly uint bannerReloadFrequency;
    public readonly bool locationUpdate;

    /// <summary>
    /// Parameter order differs from the field list: videoAdSpaceId and preloadBanner come last,
    /// after locationUpdate. Positional callers must follow this signature.
    /// </summary>
    public SmaatoCfg(
      int publisherId, int bannerAdSpaceId, int interstitialAdSpaceId,
      Option<string> bannerKeywordList, Option<string> bannerSearchQuery,
      bool bannerEnableCoppa, uint bannerReloadFrequency, bool locationUpdate,
      int videoAdSpaceId, bool preloadBanner
    ) {
      this.publisherId = publisherId;
      this.bannerAdSpaceId = bannerAdSpaceId;
      this.interstitialAdSpaceId = interstitialAdSpaceId;
      this.bannerKeywordList = bannerKeywordList;
      this.bannerSearchQuery = bannerSearchQuery;
      this.bannerEnableCoppa = bannerEnableCoppa;
      this.bannerReloadFrequency = bannerReloadFrequency;
      this.locationUpdate = locationUpdate;
      this.videoAdSpaceId = videoAdSpaceId;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() {
      return string.Format("{0}[", "SmaatoCfg") + string.Format("{0}: {1}, ", "publisherId", this.publisherId) + string.Format("{0}: {1}, ", "bannerAdSpaceId", this.bannerAdSpaceId) + string.Format("{0}: {1}, ", "interstitialAdSpaceId", this.interstitialAdSpaceId) + string.Format("{0}: {1}, ", "bannerKeywordList", this.bannerKeywordList) + string.Format("{0}: {1}, ", "bannerSearchQuery", this.bannerSearchQuery) + string.Format("{0}: {1}, ", "bannerEnableCoppa", this.bannerEnableCoppa) + string.Format("{0}: {1}, ", "bannerReloadFrequency", this.bannerReloadFrequency) + string.Format("{0}: {1}, ", "locationUpdate", this.locationUpdate) + string.Format("{0}: {1}, ", "videoAdSpaceId", this.videoAdSpaceId) + string.Format("{0}: {1}, ", "preloadBanner", this.preloadBanner) + "]";
    }
  }

  public struct ForceInitAdNetworks {
    /// <summary>
    /// The field is readonly, but the HashSet it points to is mutable. Copies of this struct share
    /// that one set, so adding a network through one copy shows in every copy.
    /// </summary>
    public readonly System.Collections.Generic.HashSet<AdNetwork> networks;

    public ForceInitAdNetworks(System.Collections.Generic.HashSet<AdNetwork> networks) {
      this.networks = networks;
    }

    public override string ToString() {
      return string.Format("{0}[", "ForceInitAdNetworks") +
             string.Format("{0}: {1}", "networks", networks.asDebugString()) + "]";
    }
  }

  public struct FallbackAdsCfg {
    /// <summary>
    /// Stored as a function, so the Option is produced each time it is invoked rather than fixed
    /// when the config is built. This struct has no ToString override, so it prints as its type
    /// name.
    /// </summary>
    public readonly System.Fn<Option<ShowInterstitialFn>> fallbackInterstitialFn;

    public FallbackAdsCfg(System.Fn<Option<ShowInterstitialFn>> fallbackInterstitialFn) {
      this.fallbackInterstitialFn = fallbackInterstitialFn;
    }
  }

  public struct InterstitialsCfg {
    public readonly int refreshPeriod;
    public readonly int firstInterstitialDelay;
    public readonly int cooldownBetweenInterstitials;
    public readonly AdWaterfallConfig waterfallConfig;
    /// <summary>
    /// An Option, so None stands for "no fallback configured". When it is Some, it prints through
    /// Option's ToString, which in turn shows FallbackAdsCfg's type name.
    /// </summary>
    public readonly Option<FallbackAdsCfg> fallbackCfg;

    public InterstitialsCfg(int refreshPeriod, int firstInterstitialDelay,
      int cooldownBetweenInterstitials, AdWaterfallConfig waterfallConfig,
      Option<FallbackAdsCfg> fallbackCfg
    ) {
      this.refreshPeriod = refreshPeriod;
      this.firstInterstitialDelay = firstInterstitialDelay;
      this.cooldownBetweenInterstitials = cooldownBetweenInterstitials;
      this.waterfallConfig = waterfallConfig;
      this.fallbackCfg = fallbackCfg;
    }

    public override string ToString() {
      // Prints cooldownBetweenInterstitials before firstInterstitialDelay, the reverse of their
      // declaration order.
      return string.Format("{0}[", "InterstitialsCfg") +
             string.Format("{0}: {1}, ", "refreshPeriod", this.refreshPeriod) +
             string.Format("{0}: {1}, ", "cooldownBetweenInterstitials", this.cooldownBetweenInterstitials) +
             string.Format("{0}: {1}, ", "firstInterstitialDelay", this.firstInterstitialDelay) +
             string.Format("{0}: {1}, ", "waterfallConfig", this.waterfallConfig) +
             string.Format("{0}: {1}", "fallbackCfg", this.fallbackCfg) +
             "]";
    }
  }

  public struct OfferwallsCfg
  {
    /// <summary>
    /// The list is immutable, so entries cannot change after construction. A default(OfferwallsCfg)
    /// holds a null list, though.
    /// </summary>
    public readonly ImmutableList<OfferwallEntry> entries;
    public readonly bool disableForNoAds;

    public OfferwallsCfg(ImmutableList<OfferwallEntry> entries, bool disableForNoAds)
    {
      this.entries = entries;
      this.disableForNoAds = disableForNoAds;
    }

    /// <summary>
    /// Every read of this property makes a fresh weighted draw, so two reads may return different
    /// networks. Each entry's weight field is its weight, and the chosen entry is mapped to its
    /// type. The result is an Option, so callers must handle the case where nothing is picked.
    /// </summary>
    public Option<AdNetwork> randomType => entries
      .randomElementByWeight(_ => _.weight)
      .map(_ => _.type);

    public override string ToString()
    {
      return string.Format("{0}[", "OfferwallsCfg") + string.Format("{0}: {1}, ", "entries", this.entries.asDebugString()) + string.Format("{0}: {1}", "disableForNoAds", this.disableForNoAds) + "]";
    }

    public struct OfferwallEntry : System.IEquatable<OfferwallEntry> {
      public readonly AdNetwork type;
      public readonly float weight;

      public OfferwallEntry(AdNetwork type, float weight)
      {
        this.type = type;
        this.weight = weight;
      }

      /// <summary>
      /// weight is compared with float.Equals, under which NaN equals NaN; this differs from the ==
      /// operator on floats.
      /// </summary>
      public bool Equals(OfferwallEntry other) {
        // ReSharper disable once SimplifyConditionalTernaryExpression
        return this.type == other.type && this.weight.Equals(other.weight);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is OfferwallEntry && Equals((OfferwallEntry) obj);
      }

      public override int GetHashCode() {
        unchecked {
          // Casts type to ushort before multiplying. For example, a type value of 3 gives 3*397 =
          // 1191, which is then XORed with weight's hash.
          return ((ushort) this.type * 397) ^ this.weight.GetHashCode();
        }
      }

      public static bool operator ==(OfferwallEntry left, OfferwallEntry right) {
        return left.Equals(right);
      }

      public static bool operator !=(OfferwallEntry left, OfferwallEntry right) {
        return !left.Equals(right);
      }

      public override string ToString()
      {
        return $"{nameof(OfferwallEntry)}[{type}, {nameof(weight)}: {weight}]";
      }

      /// <summary>
      /// Builds one entry from a nested config object: the "name" key is read through
      /// AdNetwork_.cfgParser and the "weight" key as a float.
      /// </summary>
      public static readonly Parser<OfferwallEntry> parser = configParser.flatMapTry((path, scfg) => new OfferwallEntry(
        scfg.get("name", AdNetwork_.cfgParser),
        scfg.getFloat("weight")
      ));
    }
  }

  public struct RewardedCfg {
    /// <summary>
    /// Holds only a waterfall config; InterstitialsCfg adds timing fields and a fallback on top of
    /// one.
    /// </summary>
    public readonly AdWaterfallConfig waterfallConfig;

    public RewardedCfg(AdWaterfallConfig waterfallConfig) {
      this.waterfallConfig = waterfallConfig;
    }

    public override string ToString() {
      return string.Format("{0}[", "RewardedCfg") + string.Format("{0}: {1}", "waterfallConfig", this.waterfallConfig) + "]";
    }
  }

  public struct SuperAwesomeCfg
  {
    public readonly AdId interstitialId;
    public readonly AdId videoId;
    /// <summary>
    /// Each banner pairs an AdId with a BannerSize in a tuple, so several slots of different sizes
    /// can be listed. ImmutableArray is itself a struct, and its default value is uninitialised
    /// (IsDefault) rather than empty.
    /// </summary>
    public readonly ImmutableArray<System.Tpl<AdId, BannerSize>> banners;
    public readonly bool isParentalGateEnabled;

    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public SuperAwesomeCfg(
      AdId interstitialId, AdId videoId, ImmutableArray<System.Tpl<AdId, BannerSize>> banners,
      bool isParentalGateEnabled, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner
    ) {
      this.interstitialId = interstitialId;
      this.videoId = videoId;
      this.isParentalGateEnabled = isParentalGateEnabled;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
      this.banners = banners;
    }

    public override string ToString() {
      return string.Format("{0}[", "SuperAwesomeCfg") +
             string.Format("{0}: {1}, ", "interstitialId", this.interstitialId) +
             string.Format("{0}: {1}, ", "videoId", this.videoId) +
             string.Format("{0}: {1}, ", "banners", this.banners.mkStringEnum()) +
             string.Format("{0}: {1}", "isParentalGateEnabled", this.isParentalGateEnabled) + "]";
    }

    // Sizes of images in px. https://github.com/SAPhotonics/iOS-SDK/blob/master/PhotonSDK/PhotonSDK/SAConfiguration.h#L42
    public enum BannerSize {
      /// <summary>
      /// Each name carries width then height; for example, LEADER_728_90 is 728 by 90.
      /// </summary>
      LEADER_320_50,
      LEADER_300_50,
      LEADER_728_90,
      MPU_300_250
    }

    public enum BannerColor {
      TRANSPARENT, GRAY
    }

    /// <summary>
    /// Represents an ad id on the super awesome webpage. 
    /// </summary>
    public struct AdId : System.IEquatable<AdId> {
      /// <summary>
      /// Wrapping the int makes AdId its own type, so an int needs the constructor to become an
      /// AdId. The implicit operator turns an AdId back into its int wherever an int is expected.
      /// </summary>
      public readonly int id;
      public static implicit operator int(AdId id) => id.id;

      public bool Equals(AdId other) {
        return id == other.id;
      }

      /// <summary>
      /// Needs no separate null check, because "is" is false for null.
      /// </summary>
      public override bool Equals(object obj) {
        return obj is AdId && Equals((AdId) obj);
      }

      /// <summary>
      /// The hash is the id itself, so AdId(42) hashes to 42, and equal ids always give equal
      /// hashes.
      /// </summary>
      public override int GetHashCode() {
        return id;
      }

      public static bool operator ==(AdId left, AdId right) {
        return left.Equals(right);
      }

      public static bool operator !=(AdId left, AdId right) {
        return !left.Equals(right);
      }

      public AdId(int id) {
        this.id = id;
      }

      public override string ToString() {
        // Prints as "AdId(42)" for id 42.
        return $"{nameof(AdId)}({id})";
      }
    }
  }
}
// ReSharper restore InconsistentNaming
