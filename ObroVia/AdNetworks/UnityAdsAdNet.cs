/*
 * Registers two ad network providers, Unity Ads and YouAPPi, each through an
 * AdNetworkProvider.Factory. Each factory's init lambda starts the network SDK and hooks debug
 * console entries, then returns a value that is handed to the interstitial and rewarded lambdas.
 * Those lambdas build the show, readiness and cache-result functions. Unity Ads derives cache
 * results by polling placement state every five seconds. YouAPPi wraps Java bridge objects and
 * turns Java listener callbacks into C# events; one interstitial and one rewarded listener per
 * init are shared by the console entries and the ad objects the builders create.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Advertisements;

namespace com.beltelor.ObroVia.AdNetworks {
    /// <summary>
    /// Unity Ads provider for Android and iOS. Both ad kinds are addressed by placement ids from
    /// the config: zoneId for interstitials and incZoneId for incentivized (rewarded) ads.
    /// </summary>
    class UnityAdsAdNet : AdNetworkProviderHelpers {
        const AdNetwork NETWORK = AdNetwork.UnityAds;

        /// <summary>
        /// One ShowOptions instance is shared by every interstitial show, including the console
        /// one. Its callback only logs the ShowResult, so an interstitial's outcome goes nowhere
        /// but the log.
        /// </summary>
        private static readonly ShowOptions interstitialShowOptions = new ShowOptions {
            resultCallback = result => log(NETWORK, "Interstitial Result", result)
        };
        /// <summary>
        /// The init lambda returns createData(cfg), so the later lambdas receive the same
        /// UnityAdsCfg and read both placement ids from it.
        /// </summary>
        public static readonly AdNetworkProvider.IFactory factory =
            new AdNetworkProvider.Factory<UnityAdsCfg>(
                NETWORK,
                new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer }, initData => {
                    var cfg = initData.cfg.unityAds;

                    // The SDK is initialized here, before the builders run, so the IsReady,
                    // GetPlacementState and Show calls in the later lambdas act on an initialized
                    // SDK.
                    Advertisement.Initialize(cfg.gameId);
                    // This handler is added once per init but runs on every console show. Its
                    // closures capture cfg, so the entries always target the configured
                    // placements.
                    DConsole.instance.onShow += dc => {
                        var reg = dc.registrarFor(NETWORK.ToString());
                        // Each placement gets three entries: an IsReady check, a raw
                        // PlacementState read and a Show. This lets a tester compare the SDK's
                        // readiness flag with the state that initStateChecker polls.
                        reg.register("Interstitial Ready?", () => Advertisement.IsReady(cfg.zoneId));
                        reg.register("Interstitial state", () => Advertisement.GetPlacementState(cfg.zoneId));
                        reg.register(
                            "Show Interstitial", () => Advertisement.Show(cfg.zoneId, interstitialShowOptions)
                        );
                        reg.register("Incentivized Ready?", () => Advertisement.IsReady(cfg.incZoneId));
                        reg.register("Incentivized state", () => Advertisement.GetPlacementState(cfg.incZoneId));
                        // Unlike the interstitial entry, this builds fresh ShowOptions whose
                        // callback only logs, so a console-driven incentivized show completes no
                        // future.
                        reg.register(
                            "Show Incentivized", () =>
                                Advertisement.Show(cfg.incZoneId, new ShowOptions {
                                    resultCallback = result =>
                                        log(NETWORK, "Incentivized result", result)
                                })
                        );
                    };

                    return createData(cfg);
                },
                null,
                cfg => interstitialFns(
                    NETWORK, // UnityAds API does not allow preloads.
                    delegate { },
                    report => Advertisement.Show(cfg.zoneId, interstitialShowOptions),
                    initStateChecker(() => Advertisement.GetPlacementState(cfg.zoneId), "interstitial"),
                    () => Advertisement.IsReady(cfg.zoneId)
                ),
                cfg => rewardedFns(
                    NETWORK,
                    // UnityAds API does not allow preloads.
                    delegate { },
                    () => Future<bool>.async(p =>
                        Advertisement.Show(cfg.incZoneId, new ShowOptions {
                            resultCallback = result => {
                                // This callback closes over p, the promise created for this one
                                // call to the rewarded show function.
                                log(NETWORK, "Incentivized result", result);
                                // Only ShowResult.Finished counts as earning the reward, so
                                // Skipped or Failed resolves to false. tryComplete leaves an
                                // already-completed promise unchanged.
                                p.tryComplete(result == ShowResult.Finished);
                            }
                        })),
                    initStateChecker(
                        () => Advertisement.GetPlacementState(cfg.incZoneId),
                        "incentivized"
                    ),
                    () => Advertisement.IsReady(cfg.incZoneId)
                ),
                null
            );

        /// <summary>
        /// Builds a cache-result stream for one placement. A 5-second poll pushes checkState() into
        /// adState, and the mapping listens to adState.changedValues(). Ready maps to Ad,
        /// NotAvailable or Disabled to Fail, and NoFill to NoFill. Any other state pushes nothing.
        /// Example: polls returning NoFill then Ready produce NoFill and then Ad on the returned
        /// stream. The type argument only labels log lines.
        /// </summary>
        static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> initStateChecker(Fn<PlacementState> checkState, string type) {
            var adState = new Subject<PlacementState>();
            var cacheResult = new Subject<CacheResult>();

            var changes = adState.changedValues();
            changes.subscribe(state => {
                if (state == PlacementState.Ready) {
                    cacheResult.push(CacheResult.Ad);
                }
                if (state == PlacementState.NotAvailable || state == PlacementState.Disabled) {
                    cacheResult.push(CacheResult.Fail);
                }
                if (state == PlacementState.NoFill) {
                    cacheResult.push(CacheResult.NoFill);
                }
            });
            // The flag is read once, when the checker is built. Turning logging on later adds no
            // state-change logging for this placement.
            if (ObroVia.adNetworkLogging.value) {
                changes.subscribe(state => log(NETWORK, $"{type} state changed", state));
            }

            // The callback returns true every time, and nothing in this method stops the poll once
            // it has started.
            ASync.EveryXSeconds(5f, () => {
                adState.push(checkState());
                return true;
            });

            // Callers receive cacheResult, not adState, so they only ever see CacheResult values.
            return cacheResult;
        }
    }

    /// <summary>
    /// YouAPPi provider for Android only. It drives a Java bridge through Unity's AndroidJavaClass
    /// and AndroidJavaObject, and receives callbacks through listener proxies that implement the
    /// bridge's Java interfaces.
    /// </summary>
    public class YouAPPiAdNet : AdNetworkProviderHelpers {
        /// <summary>
        /// Carries the two listeners from the init lambda to the builders. The Interstitial and
        /// Rewarded objects the builders create are bound to the listeners that init set up and the
        /// console uses.
        /// </summary>
        private struct FactoryData {
            public readonly InterstitialListener interstitialListener;
            public readonly RewardedListener rewardedListener;

            public FactoryData(InterstitialListener interstitialListener, RewardedListener rewardedListener) {
                this.interstitialListener = interstitialListener;
                this.rewardedListener = rewardedListener;
            }
        }

        /// <summary>
        /// Every Java class and interface name below is built from this package prefix, so the
        /// constants resolve only if the bridge uses the same package layout.
        /// </summary>
        public const string PATH = "com.lorvarel.youappi_bridge";

        public const string BRIDGE = PATH + ".YouAppiBridge";

        public const string INTERSTITIAL = PATH + ".Interstitial.Interstitial";
        public const string IINTERSTITIAL_LISTENER = PATH + ".Interstitial.IInterstitialListener";

        public const string INTERSTITIAL_VIDEO = PATH + ".InterstitialVideo.InterstitialVideo";
        public const string IINTERSTITIAL_VIDEO_LISTENER = PATH + ".InterstitialVideo.IInterstitialVideoListener";

        public const string REWARDED = PATH + ".Rewarded.Rewarded";
        public const string IREWARDED_LISTENER = PATH + ".Rewarded.IRewardedListener";

        public const string ILOGGING_LISTENER = PATH + ".ILoggingListener";

        public const AdNetwork NETWORK = AdNetwork.YouAPPi;

        /// <summary>
        /// Reads the shared logging setting on every access rather than caching it.
        /// </summary>
        public static bool isLoggingEnabled { get { return ObroVia.adNetworkLogging.value; } }

        /// <summary>
        /// Static entry points of the Java bridge class.
        /// </summary>
        public static class Bridge {
            static readonly AndroidJavaClass klass = new AndroidJavaClass(BRIDGE);

            /// <summary>
            /// Guards init. After the first call, later calls do nothing, even when they pass a
            /// different app token.
            /// </summary>
            static bool inited;

            public static void init(string appToken) {
                if (!inited) {
                    inited = true;
                    // Bridge is a singleton, so we don't save this object.
                    klass.CallStatic("init", appToken);
                }
            }

            /// <summary>
            /// Passes the C# proxy to Java. Every bridge log call then arrives in
            /// LoggingListener.Invoke as method "log".
            /// </summary>
            public static void enableYouAPPiLogging(LoggingListener listener) {
                klass.CallStatic("enableYouAPPiLogging", listener);
            }
        }

        /// <summary>
        /// Each instance constructs a new Java object of the given class, with the listener proxy
        /// as its constructor argument. isReady and show forward straight to that object.
        /// </summary>
        public class BaseAd {
            readonly AndroidJavaObject obj;

            protected BaseAd(string javaClassName, params object[] parameters) {
                obj = Droid.jo(javaClassName, parameters);
            }

            /// <summary>
            /// This is a call into Java on every read, not a cached value.
            /// </summary>
            public bool isReady { get { return obj.Call<bool>("isReady"); } }
            public void show() { obj.Call("show"); }
        }

        public class Interstitial : BaseAd {
            public Interstitial(InterstitialListener listener) : base(INTERSTITIAL, listener) { }
        }

        public class InterstitialVideo : BaseAd {
            public InterstitialVideo(InterstitialVideoListener listener) : base(INTERSTITIAL_VIDEO, listener) { }
        }

        public class Rewarded : BaseAd {
            public Rewarded(RewardedListener listener) : base(REWARDED, listener) { }
        }

        /// <summary>
        /// Base proxy for the Java listener interfaces. Invoke dispatches on the Java method name,
        /// raises the matching C# event and returns null for handled callbacks. Names it does not
        /// know go to BaseAdListener.
        /// </summary>
        public abstract class YouAPPiBaseAdListener : BaseAdListener {
            public event Action initSuccess;
            public event Act<Throwable> loadFailed;
            public event Act<Throwable> preloadFailed;
            // if ad is available to be viewed or not
            public event Act<bool> availabilityChange;

            protected YouAPPiBaseAdListener(string javaInterface) : base(javaInterface) { }

            public override AndroidJavaObject Invoke(string methodName, object[] args) {
                switch (methodName) {
                    case "onInitSuccess":
                        invoke(() => initSuccess);
                        break;
                    case "onLoadFailed":
                        // args[0] is converted to the Throwable binding through cast().to before
                        // the event gets it.
                        invoke(() => loadFailed, args[0].cast().to<Throwable>());
                        break;
                    case "onPreloadFailed":
                        invoke(() => preloadFailed, args[0].cast().to<Throwable>());
                        break;
                    case "onAvailabilityChanged":
                        // The boxed Java boolean is unboxed directly, so this case needs args[0]
                        // to arrive as a bool.
                        invoke(() => availabilityChange, (bool) args[0]);
                        break;
                    default:
                        return base.Invoke(methodName, args);
                }

                return null;
            }
        }

        /// <summary>
        /// Each listener level handles its own callback names and passes every other name to its
        /// parent's Invoke. A RewardedListener therefore answers every name from onRewarded down to
        /// the base cases. The protected constructor lets subclasses name their own Java interface.
        /// </summary>
        public class InterstitialListener : YouAPPiBaseAdListener {
            public event Action cardShow;
            public event Action cardClose;
            public event Action cardClick;

            public InterstitialListener() : base(IINTERSTITIAL_LISTENER) { }
            protected InterstitialListener(string javaInterface) : base(javaInterface) { }

            public override AndroidJavaObject Invoke(string methodName, object[] args) {
                switch (methodName) {
                    case "onCardShow":
                        invoke(() => cardShow);
                        break;
                    case "onCardClose":
                        invoke(() => cardClose);
                        break;
                    case "onCardClick":
                        invoke(() => cardClick);
                        break;
                    default:
                        return base.Invoke(methodName, args);
                }

                return null;
            }
        }

        /// <summary>
        /// Adds the video callbacks on top of the card and availability callbacks.
        /// </summary>
        public class InterstitialVideoListener : InterstitialListener {
            public event Action videoStart;
            public event Action videoEnd;
            public event Act<int> videoSkipped;

            public InterstitialVideoListener() : base(IINTERSTITIAL_VIDEO_LISTENER) { }
            protected InterstitialVideoListener(string javaInterface) : base(javaInterface) { }

            public override AndroidJavaObject Invoke(string methodName, object[] args) {
                switch (methodName) {
                    case "onVideoStart":
                        invoke(() => videoStart);
                        break;
                    case "onVideoEnd":
                        invoke(() => videoEnd);
                        break;
                    case "onVideoSkipped":
                        invoke(() => videoSkipped, (int) args[0]);
                        break;
                    default:
                        return base.Invoke(methodName, args);
                }

                return null;
            }
        }

        /// <summary>
        /// The top of the chain. Its Java interface is IRewardedListener, and it still dispatches
        /// every interstitial and video callback.
        /// </summary>
        public class RewardedListener : InterstitialVideoListener {
            public event Action rewarded;

            public RewardedListener() : base(IREWARDED_LISTENER) { }

            public override AndroidJavaObject Invoke(string methodName, object[] args) {
                switch (methodName) {
                    case "onRewarded":
                        invoke(() => rewarded);
                        break;
                    default:
                        return base.Invoke(methodName, args);
                }

                return null;
            }
        }

        /// <summary>
        /// Proxy for the bridge's logging interface. It expects two string arguments, a tag and a
        /// message.
        /// </summary>
        public class LoggingListener : BaseAdListener {
            public event Act<string, string> onLog;

            public LoggingListener() : base(ILOGGING_LISTENER) { }

            public override AndroidJavaObject Invoke(string methodName, object[] args) {
                switch (methodName) {
                    case "log":
                        invoke(() => onLog, (string) args[0], (string) args[1]);
                        break;
                    default:
                        return base.Invoke(methodName, args);
                }

                return null;
            }
        }

        /// <summary>
        /// Attaches logging handlers to the base events. Each log label is the prefix, a '|' and
        /// the event name, so prefix "interstitial" logs "interstitial|initSuccess". The register
        /// methods below call down this chain, so each level adds only its own events.
        /// </summary>
        public static void registerBaseListener(AdNetwork network, string prefix, YouAPPiBaseAdListener listener) {
            listener.initSuccess += logger0(network, $"{prefix}|{nameof(listener.initSuccess)}");
            listener.loadFailed += loggerAct<Throwable>(network, $"{prefix}|{nameof(listener.loadFailed)}");
            listener.preloadFailed += loggerAct<Throwable>(network, $"{prefix}|{nameof(listener.preloadFailed)}");
            listener.availabilityChange += loggerAct<bool>(network, $"{prefix}|{nameof(listener.availabilityChange)}");
        }

        public static void registerInterstitialListener(
            AdNetwork network, string prefix, InterstitialListener listener
        ) {
            registerBaseListener(network, prefix, listener);
            listener.cardShow += logger0(network, $"{prefix}|{nameof(listener.cardShow)}");
            listener.cardClick += logger0(network, $"{prefix}|{nameof(listener.cardClick)}");
            listener.cardClose += logger0(network, $"{prefix}|{nameof(listener.cardClose)}");
        }

        public static void registerInterstitialVideoListener(
            AdNetwork network, string prefix, InterstitialVideoListener listener
        ) {
            registerInterstitialListener(network, prefix, listener);
            listener.videoStart += logger0(network, $"{prefix}|{nameof(listener.videoStart)}");
            listener.videoEnd += logger0(network, $"{prefix}|{nameof(listener.videoEnd)}");
            listener.videoSkipped += loggerAct<int>(network, $"{prefix}|{nameof(listener.videoSkipped)}");
        }

        /// <summary>
        /// Covers the whole listener chain, so a rewarded listener logs card, video, availability
        /// and reward events.
        /// </summary>
        public static void registerRewardedListener(AdNetwork network, string prefix, RewardedListener listener) {
            registerInterstitialVideoListener(network, prefix, listener);
            listener.rewarded += logger0(network, $"{prefix}|{nameof(listener.rewarded)}");
        }

        public static void registerLoggingListener(AdNetwork network, string prefix, LoggingListener listener) {
            // nameof(tag) and nameof(message) give the literal words "tag" and "message". With
            // prefix "log", tag "T" and message "m", the line is "log|tag:T message:m".
            listener.onLog += (tag, message) => log0(NETWORK, $"{prefix}|{nameof(tag)}:{tag} {nameof(message)}:{message}");
        }


        /// <summary>
        /// Maps availability to cache results: true becomes Ad and false becomes Fail. NoFill is
        /// never produced for YouAPPi.
        /// </summary>
        public static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(YouAPPiBaseAdListener listener) {
            var sub = new Subject<CacheResult>();
            listener.availabilityChange += isAvailable => sub.push(isAvailable ? CacheResult.Ad : CacheResult.Fail);
            return sub;
        }

        /// <summary>
        /// The show function subscribes the caller's showEvents to events before calling ad.show().
        /// Card callbacks raised during or after show therefore reach that subscriber. Preload is a
        /// no-op because the bridge exposes none.
        /// </summary>
        public static InterstitialFns createYouAPPiInterstitialFns(
            YouAPPiAdNet.BaseAd ad, SingleSubscriberAdEventListeners events, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cache
        ) {
            return interstitialFns(
                NETWORK, // Android ads don't have preloads
                delegate { },
                showEvents => {
                    events.subscribe(showEvents);
                    ad.show();
                },
                cache,
                () => ad.isReady
            );
        }

        /// <summary>
        /// Console entries for both ad kinds reuse the factory's listeners. Ads created from the
        /// console therefore raise the same events the builders wire into their event streams and
        /// reward futures.
        /// </summary>
        public static void registerDConsoleStandard(
            DConsole dc, YouAPPiAdNet.InterstitialListener iListener, YouAPPiAdNet.RewardedListener rListener
        ) {
            var r = dc.registrarFor(AdNetwork_.str.asString(NETWORK));
            registerAdToDConsole(r, () => new Interstitial(iListener), $"{nameof(Interstitial)}");
            registerAdToDConsole(r, () => new Rewarded(rListener), $"{nameof(Rewarded)}");
        }

        /// <summary>
        /// adOpt lives in the closures shared by the three entries, so "Create" replaces any
        /// earlier ad. With no ad created, the ready check logs false and "Show" logs "not ready"
        /// instead of showing.
        /// </summary>
        public static void registerAdToDConsole(DConsoleRegistrar r, Fn<BaseAd> createAd, string adType) {
            Option<BaseAd> adOpt = Option<BaseAd>.None;
            r.register(
                $"Create {adType}",
                () => adOpt = createAd().some()
            );

            r.register(
               $"Is {adType} ready?",
               () => log0(NETWORK, $"{adType}|isReady: {adOpt.isSome && adOpt.get.isReady}")
            );

            r.register(
               $"Show {adType}",
               () => adOpt.filter(ad => ad.isReady).voidFold(
                      logger0(NETWORK, $"{adType} not ready"), ad => ad.show()
                  )
            );
        }

        public static readonly AdNetworkProvider.IFactory factory =
            new AdNetworkProvider.Factory<FactoryData>(
                NETWORK,
                new[] { RuntimePlatform.Android },
                initData => {
                    // Bridge.init runs before any listener or ad object exists, so the Java ad
                    // objects built later find the bridge already initialized.
                    Bridge.init(initData.cfg.youappi.appToken);
                    var interstitialListener = new InterstitialListener();
                    var rewardedListener = new RewardedListener();
                    // Logging hooks are attached only if the setting is on at init time. Without
                    // them the listeners still raise their events for the builders and the
                    // console.
                    if (YouAPPiAdNet.isLoggingEnabled) {
                        registerInterstitialListener(NETWORK, "interstitial", interstitialListener);
                        registerRewardedListener(NETWORK, "rewarded", rewardedListener);
                        var logger = new LoggingListener();
                        Bridge.enableYouAPPiLogging(logger);
                        registerLoggingListener(NETWORK, "log", logger);
                    }

                    // Registered on each console show, so the entries are recreated with the same
                    // two listeners every time.
                    DConsole.instance.onShow +=
                        dc => registerDConsoleStandard(dc, interstitialListener, rewardedListener);
                    return createData(new FactoryData(interstitialListener, rewardedListener));
                },
                null,
                data => {
                    // Interstitial builder. The listener's card show, click and close events are
                    // forwarded into the events streams that the show function subscribes callers
                    // to.
                    var listener = data.interstitialListener;
                    var cache = createCacheResults(listener);

                    var events = new SingleSubscriberAdEventListeners();
                    listener.cardShow += () => events.shown.push(F.unit);
                    listener.cardClick += () => events.clicked.push(F.unit);
                    listener.cardClose += () => events.closed.push(F.unit);

                    // This one Java interstitial object serves every show and readiness check made
                    // through the returned functions.
                    var ad = new Interstitial(listener);

                    return createYouAPPiInterstitialFns(ad, events, cache);
                },
                data => {
                    var listener = data.rewardedListener;
                    var cache = createCacheResults(listener);

                    var ad = new Rewarded(listener);
                    // Each show call attaches three handlers to the shared rewarded listener and
                    // removes them once the future completes, so later shows do not pile up stale
                    // handlers. onRewarded resolves true. onVideoSkipped resolves false. A close
                    // resolves false only if nothing has resolved the promise yet. Example: reward
                    // followed by close gives true, while skip followed by close gives false.
                    Fn<Future<bool>> showAd = () => Future<bool>.async(
                                                      (p, f) => {
                                                          Action onRewardCompleted = () => p.complete(true);
                                                          Act<int> onVideoSkipped = _ => p.complete(false);
                                                          Action onClosed = () => p.tryComplete(false);

                                                          listener.rewarded += onRewardCompleted;
                                                          listener.videoSkipped += onVideoSkipped;
                                                          listener.cardClose += onClosed;
                                                          f.onComplete(_ => {
                                                              listener.rewarded -= onRewardCompleted;
                                                              listener.videoSkipped -= onVideoSkipped;
                                                              listener.cardClose -= onClosed;
                                                          });

                                                          // Handlers are attached before show is called, so a
                                                          // callback raised during show still reaches this
                                                          // future.
                                                          ad.show();
                                                      }
                                                  );

                    // Cache results come from availabilityChange and readiness from the Java
                    // object. Preload is a no-op, matching the interstitial builder.
                    return rewardedFns(
                        NETWORK,
                        delegate { }, // Android ads don't have preloads
                        showAd,
                        cache,
                        () => ad.isReady
                    );
                },
                null
            );
    }
}
