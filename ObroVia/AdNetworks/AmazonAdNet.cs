/*
 * Connects the Amazon ad SDK on Android to the ad network provider framework. The factory's init
 * step registers the app through AdRegistration, creates one banner listener and one interstitial
 * listener, and stores them with the config in FactoryData. The banner and interstitial functions
 * then create Java wrapper objects that report to those shared listeners, and registerListeners
 * turns the listener events into a stream of CacheResult values. ErrorCode, AdSizeJava and
 * AdTargetingOptions are thin bindings over Java objects, and AmazonAdSizeExts maps the configured
 * size enum to its Java AdSize constant. Debug console entries let a tester build banners and
 * interstitials by hand.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class AmazonAdNet : AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.Amazon;

    /// <summary>
    /// Shared by banners and interstitials and handed to the Java wrappers as milliseconds, so 30
    /// seconds arrives as 30000.
    /// </summary>
    private static readonly Duration DEFAULT_TIMEOUT = 30.seconds();

    /// <summary>
    /// Adds a log handler to every listener event, with prefix ("banner" or "interstitial") marking
    /// which shared listener fired; handlers are only added, so each call logs each event once
    /// more.
    /// </summary>
    private static void setupDebugListeners(string prefix, AmazonAdListener listener) {
      listener.adCollapsed += logger0(NETWORK, $"{prefix} adCollapsed");
      listener.adDismissed += logger0(NETWORK, $"{prefix} adDismissed");
      listener.adExpanded += logger0(NETWORK, $"{prefix} adExpanded");
      listener.adLoaded += logger0(NETWORK, $"{prefix} adLoaded");
      listener.adResized += logger0(NETWORK, $"{prefix} adResized");
      listener.adExpired += logger0(NETWORK, $"{prefix} adExpired");
      // The failure event carries the Java error code and a message, so both go into the log line
      // instead of using logger0.
      listener.adFailedToLoad += (error, msg) => log0(NETWORK, $"{prefix} adFailedToLoad | {error} | {msg}");
    }

    /// <summary>
    /// Creates a fresh Subject and pushes one CacheResult per load outcome: loaded gives Ad,
    /// expired gives Expired, and a load failure gives NoFill or Fail. The handlers stay attached
    /// to the listener passed in, which is shared by every ad of that kind.
    /// </summary>
    private static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> registerListeners(AmazonAdListener adListener) {
      var cacheResult = new Subject<CacheResult>();
      // The two enum values are compared with Java's equals on the underlying objects, so only the
      // NO_FILL constant maps to NoFill and every other error code, known or not, maps to Fail.
      adListener.adFailedToLoad += (error, msg) => cacheResult.push(
        error.java.Call<bool>("equals", ErrorCode.NO_FILL.java) ? CacheResult.NoFill : CacheResult.Fail
      );
      adListener.adExpired += () => cacheResult.push(CacheResult.Expired);
      adListener.adLoaded += () => cacheResult.push(CacheResult.Ad);
      return cacheResult;
    }

    /// <summary>
    /// Binding for the Java AdError.ErrorCode enum; each static field is resolved by name through
    /// the EnumBuilder, and new instances wrap the Java object passed to the constructor.
    /// </summary>
    public sealed class ErrorCode : LORVARELLib.Android.Bindings.java.lang.Enum {
      private static readonly EnumBuilder<ErrorCode> builder =
        EnumBuilder.create<ErrorCode>(
          "com.amazon.device.ads.AdError$ErrorCode",
          jo => new ErrorCode(jo)
        );

      // Network is not available when making an ad request.
      public static readonly ErrorCode NETWORK_ERROR    = builder.add("NETWORK_ERROR");
      // GetAd call to Ad Server timed out.
      public static readonly ErrorCode NETWORK_TIMEOUT  = builder.add("NETWORK_TIMEOUT");
      // No ads to show from server.
      public static readonly ErrorCode NO_FILL          = builder.add("NO_FILL");
      // Could not process or handle Ad properly.
      public static readonly ErrorCode INTERNAL_ERROR   = builder.add("INTERNAL_ERROR");
      // Application made incorrect ad request. For eg: Set invalid targeting parameters etc.
      public static readonly ErrorCode REQUEST_ERROR    = builder.add("REQUEST_ERROR");

      public ErrorCode(AndroidJavaObject java) : base(java) { }
    }

    /**
     * Applications should set the correct android:configChanges attribute in AndroidManifest.xml
     * to avoid potential problems when orientation changes (https://developer.android.com/guide/topics/manifest/activity-element.html?hl=de#config):
     *
     * For example, a size should be on of AdSize.SIZE_300x250, AdSize.SIZE_320x50, AdSize.SIZE_600x90, AdSize.SIZE_728x90, AdSize.SIZE_1024x50
     * or AdSize.SIZE_AUTO (reads width of the device orientation, if orientation changes use AdSize.SIZE_AUTO_NO_SCALE and reload ad!)
     * or AdSize.SIZE_AUTO_NO_SCALE (reads width of the device orientation and then set ad to scaleType=fitCenter)
     **/
    public class AdSizeJava : Binding {
      public static readonly AdSizeJava SIZE_320x50;
      public static readonly AdSizeJava SIZE_300x250;
      public static readonly AdSizeJava SIZE_600x90;
      public static readonly AdSizeJava SIZE_728x90;
      public static readonly AdSizeJava SIZE_1024x50;
      public static readonly AdSizeJava SIZE_AUTO;
      public static readonly AdSizeJava SIZE_AUTO_NO_SCALE;

      /// <summary>
      /// Each static size is read once, by field name, from the Java AdSize class the first time
      /// AdSizeJava is used.
      /// </summary>
      static AdSizeJava() {
        // The using block disposes the Java class handle after all seven fields are read; the
        // AdSizeJava objects keep only the static field values.
        using (var klass = Droid.javaClass("com.amazon.device.ads.AdSize")) {
          SIZE_320x50 = new AdSizeJava(klass.gsjo("SIZE_320x50"));
          SIZE_300x250 = new AdSizeJava(klass.gsjo("SIZE_300x250"));
          SIZE_600x90 = new AdSizeJava(klass.gsjo("SIZE_600x90"));
          SIZE_728x90 = new AdSizeJava(klass.gsjo("SIZE_728x90"));
          SIZE_1024x50 = new AdSizeJava(klass.gsjo("SIZE_1024x50"));
          SIZE_AUTO = new AdSizeJava(klass.gsjo("SIZE_AUTO"));
          SIZE_AUTO_NO_SCALE = new AdSizeJava(klass.gsjo("SIZE_AUTO_NO_SCALE"));
        }
      }

      private AdSizeJava(AndroidJavaObject java) : base(java) { }
    }

    public class AdTargetingOptions : Binding {
      /// <summary>
      /// One shared Java AdTargetingOptions with no floor price or geolocation set; every banner
      /// and interstitial built in this file passes this same instance.
      /// </summary>
      public static readonly AdTargetingOptions defaultOptions = new AdTargetingOptions();

      public AdTargetingOptions() : base(new AndroidJavaObject("com.amazon.device.ads.AdTargetingOptions")) { }
      public void setFloorPrice(long floorPrice) => java.cjo("setFloorPrice", floorPrice);
      public void enableGeoLocation(bool enable) => java.cjo("enableGeoLocation", enable);
    }

    /// <summary>
    /// Calls static methods of the Java AdRegistration class through a class handle looked up once
    /// in the static constructor.
    /// </summary>
    private static class AdRegistration {
      private static readonly AndroidJavaClass klass;

      static AdRegistration() {
        klass = Droid.jc("com.amazon.device.ads.AdRegistration");
      }

      public static void setAppKey(string key) => klass.CallStatic("setAppKey", key);
      public static void enableLogging(bool enable) => klass.CallStatic("enableLogging", enable);
      public static void enableTesting(bool enable) => klass.CallStatic("enableTesting", enable);
      public static void registerApp(Context context) => klass.CallStatic("registerApp", context.java);
    }

    /// <summary>
    /// What the init step hands to the banner and interstitial functions: the Amazon config section
    /// and the two listeners created once at startup.
    /// </summary>
    private struct FactoryData {
      public readonly AmazonCfg cfg;
      public readonly AmazonAdListener bannerListener;
      public readonly AmazonAdListener interstitialListener;

      public FactoryData(AmazonCfg cfg, AmazonAdListener bannerListener,
                         AmazonAdListener interstitialListener) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.cfg = cfg;
      }
    }

    /// <summary>
    /// Android-only factory. Banner functions build an AmazonBanner placed at the top only for
    /// BannerCfg.Type.Top, with size and preloading taken from config; interstitial functions build
    /// one AmazonInterstitial per call. Both connect cache results through registerListeners on the
    /// shared listener of their kind.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory =
      new Factory<FactoryData>(
        NETWORK, new[] {RuntimePlatform.Android},
        (initData) => {
          var cfg = initData.cfg.amazon;

          // The test and logging flags are only turned on here, never off, and both are applied
          // before registerApp and setAppKey.
          if (ObroVia.adNetworkTestMode.value) AdRegistration.enableTesting(true);
          if (ObroVia.adNetworkLogging.value) AdRegistration.enableLogging(true);
          AdRegistration.registerApp(AndroidActivity.current);
          AdRegistration.setAppKey(cfg.appKey);

          var bannerListener = new AmazonAdListener();
          var interstitialListener = new AmazonAdListener();

          // Debug logging is attached to the same listeners the real ads use, so it also logs ads
          // created from the config.
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
          }

          // Runs every time the debug console opens, registering a fresh set of Amazon entries.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            {
              // These locals are captured by the option actions below and by bannerFn, so choosing
              // options before pressing the banner action changes the banner that gets built.
              var isTopBanner = false;
              var preloadBanner = false;
              foreach (var b in DConsole.bools) {
                registrar.register($"top banner={b}", () => isTopBanner = b);
                registrar.register($"preload banner={b}", () => preloadBanner = b);
              }
              // Starts at SIZE_AUTO_NO_SCALE until a size entry is chosen; one entry is registered
              // for each AmazonAdSize value.
              var bannerSize = AmazonAdSize.SIZE_AUTO_NO_SCALE;
              foreach (var s in EnumUtils.GetValues<AmazonAdSize>()) {
                registrar.register($"size={s}", () => bannerSize = s);
              }
              // Reads the captured top, preload and size choices each time it is called, so every
              // created banner uses the values chosen at that moment.
              IStandardBanner bannerFn() => new AmazonBanner(
                isTopBanner, bannerListener, bannerSize, AdTargetingOptions.defaultOptions,
                preloadBanner
              );
              registerBannerDConsole(registrar, "banner", bannerFn);
            }
            // Debug interstitials use the same shared interstitial listener as configured ones.
            Fn<IStandardInterstitial> interstitialFn =
              () => new AmazonInterstitial(interstitialListener, AdTargetingOptions.defaultOptions);
            registerInterstitialDConsole(registrar, "interstitial", interstitialFn);
          };

          return createData(new FactoryData(cfg, bannerListener, interstitialListener));
        },
        createBannerFns: (data, type) => bannerFnsWithPreloading(NETWORK,
          () => new AmazonBanner(
            type == BannerCfg.Type.Top, data.bannerListener, data.cfg.bannerSize,
            AdTargetingOptions.defaultOptions, data.cfg.preloadBanners
          ),
          () => registerListeners(data.bannerListener),
          data.cfg.preloadBanners
        ),
        createInterstitialFns: (data) => standardInterstitialFns(
          NETWORK, new AmazonInterstitial(data.interstitialListener, AdTargetingOptions.defaultOptions),
          registerListeners(data.interstitialListener)
        )
      );

    /// <summary>
    /// Receives ad callbacks from the Java interface named in the base constructor and raises them
    /// as C# events.
    /// </summary>
    public class AmazonAdListener : BaseAdListener {
      public event Act<ErrorCode, string> adFailedToLoad;
      public event Action adLoaded;
      public event Action adExpanded;
      public event Action adCollapsed;
      public event Action adDismissed;
      public event Action adResized;
      public event Action adExpired;

      public AmazonAdListener() : base("com.beltelor.amazon_wrapper.IAdListener") { }

      private void onAdLoaded() => invoke(() => adLoaded);
      /// <summary>
      /// The raw Java error object is wrapped in ErrorCode before raising, so handlers such as the
      /// one in registerListeners can compare it with the ErrorCode constants.
      /// </summary>
      private void onAdFailedToLoad(AndroidJavaObject errorCode, string message) => invoke(() => adFailedToLoad, new ErrorCode(errorCode), message);
      private void onAdExpanded() => invoke(() => adExpanded);
      private void onAdCollapsed() => invoke(() => adCollapsed);
      private void onAdDismissed() => invoke(() => adDismissed);
      private void onAdResized() => invoke(() => adResized);
      private void onAdExpired() => invoke(() => adExpired);
    }

    /// <summary>
    /// Builds the Java AmazonBanner wrapper with the current activity, the listener, the Java size
    /// and targeting objects, the preload flag and DEFAULT_TIMEOUT in milliseconds.
    /// </summary>
    private class AmazonBanner : StandardBanner {
      public AmazonBanner(bool isTopBanner, AmazonAdListener listener, AmazonAdSize adSize, AdTargetingOptions opts,
        bool preloadBanner)
        : base(Droid.javaObject("com.beltelor.amazon_wrapper.AmazonBanner",
          AndroidActivity.current.java,
          isTopBanner,
          listener,
          adSize.toJava().java,
          opts.java,
          preloadBanner,
          DEFAULT_TIMEOUT.millis
        )) { }
    }

    /// <summary>
    /// Builds the Java AmazonInterstitial wrapper with the current activity, the listener, the
    /// targeting options and DEFAULT_TIMEOUT in milliseconds.
    /// </summary>
    private class AmazonInterstitial : StandardInterstitial {
      public AmazonInterstitial(AmazonAdListener listener, AdTargetingOptions opts)
        : base(Droid.javaObject("com.beltelor.amazon_wrapper.AmazonInterstitial",
          AndroidActivity.current.java,
          listener,
          opts.java,
          DEFAULT_TIMEOUT.millis
        )) { }
    }
  }

  public static class AmazonAdSizeExts {
    /// <summary>
    /// Maps each AmazonAdSize to the AdSizeJava constant of the same name, so configs can name
    /// sizes without touching Java.
    /// </summary>
    public static AmazonAdNet.AdSizeJava toJava(this AmazonAdSize adSize) {
      switch (adSize) {
        case AmazonAdSize.SIZE_320x50:         return AmazonAdNet.AdSizeJava.SIZE_320x50;
        case AmazonAdSize.SIZE_300x250:        return AmazonAdNet.AdSizeJava.SIZE_300x250;
        case AmazonAdSize.SIZE_600x90:         return AmazonAdNet.AdSizeJava.SIZE_600x90;
        case AmazonAdSize.SIZE_728x90:         return AmazonAdNet.AdSizeJava.SIZE_728x90;
        case AmazonAdSize.SIZE_1024x50:        return AmazonAdNet.AdSizeJava.SIZE_1024x50;
        case AmazonAdSize.SIZE_AUTO:           return AmazonAdNet.AdSizeJava.SIZE_AUTO;
        case AmazonAdSize.SIZE_AUTO_NO_SCALE:  return AmazonAdNet.AdSizeJava.SIZE_AUTO_NO_SCALE;
        // Any value outside the seven named cases, such as a cast integer, goes to F.matchErr with
        // the enum name and the value's text.
        default: return F.matchErr<AmazonAdNet.AdSizeJava>(
          "AmazonAdSize", adSize.ToString());
      }
    }
  }
}
