/*
 * Runs the loader scene. Start picks a graphics quality level and geocodes the device with a short
 * timeout, then afterGeocoding builds analytics and, when ads are enabled, runs the consent and
 * age gates, whose answers are kept in player prefs. After that, the initialize coroutine starts
 * fetching configs, loads the main scene additively, parses the configs and hands off to
 * InitializationController. The progress slider has a scene-load band from sceneLoadStart to
 * sceneLoadEnd, and the space above it is shared among the InitStageName steps, which loadProgress
 * counts through currentStep. Stage timings go to analytics, measured against the shared static
 * stopwatch total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using AdvancedInspector;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Utils;
using Assets.Generated;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.FallbackAds;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Services;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.utilities.packetzoom;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Functional.F;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using AgeGate = Code.Init.AgeGate;
using ConsentGate = Code.Init.ConsentGate;
using TextureSize = Code.Utils.TextureSize;
using static com.beltelor.LORVARELLib.Logger.Log;

namespace Assets.Code.Init {
  public class Loader : MonoBehaviour, IMB_Awake, IMB_Start, IMB_OnValidate {
    // ReSharper disable NotNullMemberIsNotInitialized
    [SerializeField, NotNull] private RuntimeSceneRef mainScene;
    [SerializeField, NotNull] AgeGate ageGate;
    [SerializeField, NotNull] ConsentGate consentGate;
    [SerializeField, NotNull] GameObject logo;
    [SerializeField, NotNull] Slider slider;
    [SerializeField, NotNull] Canvas canvas;
    [SerializeField, NotNull] Image sliderFill;
    // ReSharper restore NotNullMemberIsNotInitialized
    [SerializeField, NotNull] Text status;
    [SerializeField] Texts texts;

    [SerializeField, NotNull] LoaderStyle loaderStyle;

    [SerializeField, NotNull] AudioListener loaderAudioListener;

    /// <summary>
    /// Slider fractions that bound the band filled while the main scene loads. With the defaults
    /// 0.2 and 0.7, scene loading moves the bar from 0.2 towards 0.7, and the stages use 0.7 to 1.
    /// OnValidate keeps start at or below end.
    /// </summary>
    [SerializeField, RangeValue(0, 1)] float sceneLoadStart = 0.2f;
    [SerializeField, RangeValue(0, 1)] float sceneLoadEnd = 0.7f;

    // ReSharper restore NotNullMemberIsNotInitialized

    [SerializeField, NotNull] ControllerMouseCursor _controllerMouseCursor;
    /// <summary>
    /// Created in afterGeocoding, so it is null until geocoding has finished or timed out.
    /// </summary>
    ControllerMouseCursor.Init controllerMouseCursor;

    /// <summary>
    /// The cursor is enabled only while both flags are true. cmcInLoader is cleared in startInit
    /// and set again after the loader scene unloads. cmcInScreens is handed to
    /// InitializationController.
    /// </summary>
    readonly IRxRef<bool> cmcInLoader = RxRef.a(true), cmcInScreens = RxRef.a(true);
    /// <summary>
    /// Starts out holding the loader canvas and is switched to main.canvas after config parsing, so
    /// the cursor moves to the main scene's canvas.
    /// </summary>
    IRxRef<Canvas> canvasRx;

    /// <summary>
    /// Pairs a stage with its status label. stageNameToText takes the first entry whose stage
    /// matches.
    /// </summary>
    [Serializable]
    struct InitStageText {
      public InitStageName stage;
      public string text;
    }

    [Serializable]
    struct Texts {
      public InitStageText[] stageTexts;
      public string startInitialization;
      public string loadingMainScene;
      public string loaded;
    }

    /// <summary>
    /// Scene-load progress thresholds, walked in order by loadMain. Each one produces a single
    /// progress event the first time progress reaches it.
    /// </summary>
    static readonly ImmutableArray<float> eventsOnProgress = ImmutableArray.Create(
      0.25f, 0.50f, 0.75f, 1f
    );
    
    /// <summary>
    /// Shared by every registerTime call. It only starts in initialize, so any earlier timing would
    /// report a total of 0.
    /// </summary>
    static readonly Stopwatch total = new Stopwatch();

    /// <summary>
    /// Carries the results of afterGeocoding through the gates into initialize. experimentNameP is
    /// completed in initialize after configs are parsed, which resolves the future that analytics
    /// was given.
    /// </summary>
    struct InitData {
      public readonly Option<GeocodeResult> deviceGeocoding;
      public readonly LORVARELAnalytics analytics;
      public readonly Promise<Option<string>> experimentNameP;
      public readonly Option<SweetPricingInit> sweetPricing;

      public InitData(
        Option<GeocodeResult> deviceGeocoding, LORVARELAnalytics analytics,
        Promise<Option<string>> experimentNameP, Option<SweetPricingInit> sweetPricing
      ) {
        this.deviceGeocoding = deviceGeocoding;
        this.analytics = analytics;
        this.experimentNameP = experimentNameP;
        this.sweetPricing = sweetPricing;
      }
    }

    /// <summary>
    /// Counts the InitStageName values. loadProgress divides the band above sceneLoadEnd by this
    /// number.
    /// </summary>
    static readonly int REST_TOTAL_STEPS = Enum.GetValues(typeof(InitStageName)).Length;

    /// <summary>
    /// Incremented on every loadProgress call, so it counts stage starts plus the final "loaded"
    /// update.
    /// </summary>
    private uint currentStep = 0;

    /// <summary>
    /// Labels the event with the percentage; for example, 25 becomes "Progress 25%".
    /// </summary>
    static void progressEvent(int percentage, Duration stageDuration, LORVARELAnalytics analytics) {
      registerTime($"Progress {percentage}%", stageDuration, analytics);
    }

    /// <summary>
    /// Total is the stopwatch's elapsed milliseconds cast to int. The default stage string is built
    /// only when info logging is on, but the analytics event is always reported.
    /// </summary>
    static void registerTime(
      string name, Duration stageDuration, LORVARELAnalytics analytics, string stageStr = null
    ) {
      var total = new Duration((int) Loader.total.ElapsedMilliseconds);
      if (Log.isInfo) {
        stageStr = stageStr ?? $"stage={stageDuration.millis}ms";
        Log.info($"[{nameof(Loader)} stopwatch] {name}: total={total.millis}ms {stageStr}");
      }
      analytics.report(new AE_Loader_StageTiming(name, stageDuration, total));
    }

    /// <summary>
    /// Hides both gates and the slider. The gates are activated later only if the flow reaches
    /// them, and the slider is shown at the start of initialize.
    /// </summary>
    public void Awake() {
      consentGate.gameObject.SetActive(false);
      ageGate.gameObject.SetActive(false);
      slider.gameObject.SetActive(false);
    }

    /// <summary>
    /// True when the analytics segment value is below int.MaxValue / 2. It decides whether
    /// initPacketZoom runs and which prefix the experiment name gets.
    /// </summary>
    public static bool packetZoomUsed => ObroViaAnalytics.segment.value < int.MaxValue / 2;
    static LORVARELAnalyticsSettings analyticsSettings => LORVARELAnalyticsSettings.instance;

    /// <summary>
    /// Quality drops to level 0 when the dev setting forces it. Otherwise it drops only when some
    /// texture override format is unsupported and graphics memory is 256 MB or less. An unsupported
    /// format with 512 MB keeps the current quality.
    /// </summary>
    public void Start() {
      // Seems that having high graphics setting on High results in crashes
      // on Mali GPUs and devices with other low-end graphics. We'll thus fallback to lowest preset if
      // textures or memory would not work.
      // Setting this cannot be done in pre-loader, since Unity resets these quality settings
      // when pre-loader scene is unloaded.
      var lowGraphicsMemory = !TextureSize.devForcedFastestQualitySetting.value
        ? Assets.Generated.SpritePackerBuildSettings.textureOverride.exists(
            tf => !AE_TextureSupport.supported(tf) && SystemInfo.graphicsMemorySize <= 256
          )
        : true;
      if (lowGraphicsMemory) {
        if (Log.isInfo) Log.info("Setting quality settings to fastest");
        QualitySettings.SetQualityLevel(0);
      }

      // Frame rate from the built-in defaults. initialize replaces it with the parsed config value
      // unless testing shortcuts are on.
      Application.targetFrameRate = DefaultGameConfigs.common.targetFPS;

      slider.value = 0;

      ReadLogLevel.readLogLevel(Log.defaultLogger);

      if (packetZoomUsed) initPacketZoom();

      // Uses real time so the timeout isn't affected by the game's time scale. If the result isn't
      // a right or holds none, afterGeocoding gets None and loading continues without location
      // data.
      LORVARELGeocoder.instance.geocode()
      .timeout(Duration.fromSeconds(waitForLocalGeocodingTimeout), TimeContext.realTime)
      .onComplete(e => afterGeocoding(e.rightValue.flatten()));
    }

    /// <summary>
    /// The experiment-name future is created unresolved and given to analytics now. Its promise
    /// travels in InitData and is completed after configs are parsed.
    /// </summary>
    void afterGeocoding(Option<GeocodeResult> deviceGeocoding) {
      var sweetPricing = initSweetPricing(deviceGeocoding);
      Promise<Option<string>> expNameP;
      var experimentNameF = Future<Option<string>>.async(out expNameP);
      // With testing shortcuts on, the development analytics stack includes its extra sink only
      // when a custom URL is set in the build info. Otherwise the full stack is built.
      var analytics = Assets.Code.Utils.TestingShortcuts.enabled ?
        (LORVARELAnalytics) new LORVARELAnalyticsStackDevel(GeneratedBuildInfo.customCrunchyUrl.map(_ =>
          ObroViaAnalytics.crunchy(deviceGeocoding, experimentNameF)
        ), Log.defaultLogger) : ObroViaAnalytics.stack(
          deviceGeocoding, experimentNameF, analyticsSettings, Log.defaultLogger
        );
      var initData = new InitData(deviceGeocoding, analytics, expNameP, sweetPricing);

      ObroVia.gameStart(analytics);

      // The cursor init needs the reactive canvas, so canvasRx has to exist before the cursor is
      // built.
      canvasRx = new RxRef<Canvas>(canvas);
      controllerMouseCursor = new ControllerMouseCursor.Init(
        _controllerMouseCursor, canvasRx, (int) SRSortingLayers.Foreground
      );
      cmcInLoader.zip(cmcInScreens).subscribeWhileAlive(
        gameObject, t => controllerMouseCursor.enabled.value = t._1 && t._2
      );

      // Stays null; initialize calls it through ?.Invoke, so nothing runs at the end.
      Action onFinish = null;
      logo.SetActive(false);
      // Only the ads build goes through the consent and age gates. The other path starts
      // initialize without age or gender and never reaches ObroViaDataMonetization.init in
      // startInit.
      if (Parts.obrovia_ads)
        startConsentGate(initData, analytics, onFinish);
      else
        ASync.StartCoroutine(initialize(initData, Option<Age>.None, Option<Gender>.None, onFinish));
      loaderStyle.loadingBarStyle.applyStyle(sliderFill);
    }

    /// <summary>
    /// Returns Some only when a generated app key exists, because the store id is always wrapped in
    /// Some. The parameters always include device_model, and include country only when geocoding
    /// produced a country code.
    /// </summary>
    Option<SweetPricingInit> initSweetPricing(Option<GeocodeResult> deviceGeocoding) {
      var appKey = SweetPricingGenerated.appKey.map(s => new AppKey(s));
      var storeId = new StoreId(SweetPricingGenerated.storeId).some();
      return appKey.zip(storeId).map(t => new SweetPricingInit(
        SweetPricing.create(Log.defaultLogger, t._1, new Dictionary<string, string> {
          { "device_model", SystemInfo.deviceModel },
        }.addOptAnd("country", deviceGeocoding.map(a => a.countryCode))),
        t._2
      ));
    }

    void initPacketZoom() {
      Option<Tpl<string, string>> info = Option<Tpl<string, string>>.None;
      #pragma warning disable 162
      if (info.isSome) {
        var val = info.get;
        if (Log.isDebug) {
          Log.rdebug($"{nameof(PZAndroid)}: enabling debug logs");
          PZAndroid.EnableDebugLogs();

          Log.rdebug($"Initializing {nameof(PZAndroid)}");
        }
        PZAndroid.Init(val._1, val._2);
      }
      else {
        if (Log.isDebug) Log.rdebug($"Not initializing {nameof(PZAndroid)}" +
          $" - app id/key not specified.");
      }
      #pragma warning restore 162
    }

    void startConsentGate(
      InitData initData, LORVARELAnalytics analytics, Action onFinish
    ) {
      // Once the flag is saved as true, later launches destroy the consent gate right away and go
      // straight to the age gate.
      var consentPrefVal = PrefVal.player.boolean("agreeded_on_consent", false);
      if (!consentPrefVal.value) {
        analytics.report(new AE_Generic(AE_Generic.Kind.consent_seen));
        if (Log.isDebug) Log.rdebug($"[{nameof(Loader)}] Starting consent dialog");
        var consentGateScript = new ConsentGate.Init(consentGate);
        // Reacts to a single click. It saves the flag before destroying the gate, so a crash later
        // in loading doesn't bring the dialog back.
        consentGateScript.continueClicked.subscribeForOneEvent(_ => {
          consentPrefVal.value = true;
          Destroy(consentGate.gameObject);
          analytics.report(new AE_Generic(AE_Generic.Kind.consent_complete));
          startAgeGate(initData, analytics, onFinish);
        });
      }
      else {
        Destroy(consentGate.gameObject);
        startAgeGate(initData, analytics, onFinish);
      }
    }

    void startAgeGate(InitData initData, LORVARELAnalytics analytics, Action onFinish) {
      var dateOfBirth = PrefVal.player.custom("date_of_birth", Option<DateTime>.None,
        SerializedRW.opt(SerializedRW.dateTime)
      );
      var gender = PrefVal.player.custom("gender", Option<Gender>.None,
        SerializedRW.opt(Gender_.serializedRW)
      );

      // If we have cached playerAge & gender, we can just start init immediately.
      foreach (var t in dateOfBirth.value.zip(gender.value)) {
        t.ua((date, g) => {
          Destroy(ageGate.gameObject);
          startInit(initData, date, g, onFinish);
        });
        return;
      }

      if (Log.isDebug) Log.rdebug($"[{nameof(Loader)}] Starting age gate dialog.");
      // The dialog is prefilled with any stored date, even when gender is missing.
      var ageGateScript = new AgeGate.Init(ageGate, dateOfBirth.value);
      // Saves both answers, so the next launch takes the cached path above.
      ageGateScript.dateAndGenderSelected.onComplete(tpl => tpl.ua((date, g) => {
        Destroy(ageGate.gameObject);
        dateOfBirth.value = date.some();
        gender.value = g.some();
        analytics.report(new AE_Generic(AE_Generic.Kind.age_gate_complete));
        startInit(initData, date, g, onFinish);
      }));
    }

    /// <summary>
    /// Hides the cursor through cmcInLoader for the duration of initialization.
    /// </summary>
    void startInit(InitData initData, DateTime dateOfBirth, Gender gender, Action onFinish) {
      loaderAudioListener.gameObject.SetActive(false);

      if (Log.isDebug) Log.rdebug($"[{nameof(Loader)}] Starting init");
      cmcInLoader.value = false;
      // An age that can't be calculated falls back to 0 instead of stopping the load.
      var age = Age.calculate(dateOfBirth, DateTime.Now).rightValue.getOrElse(new Age(0));
      ObroViaDataMonetization.init(
        Settings.userAllowsDataCollection.value, Settings.dataCollectionAllowed(age.some()).value,
        dateOfBirth, gender, initData.analytics, ObroViaAnalytics.androidAdvertisingIdClientInfo
      );
      if (Log.isDebug) Log.rdebug($"Player age: {age}, gender: {gender}");
      ASync.StartCoroutine(
        initialize(initData, age.some(), gender.some(), onFinish)
      );
    }

    float sceneLoadRange => sceneLoadEnd - sceneLoadStart;
    float restLoadRange => 1 - sceneLoadEnd;

    /// <summary>
    /// With the defaults, p = 0.5 gives 0.2 + 0.5 * 0.5 = 0.45. Unity's maximum progress of 0.9
    /// gives 0.65.
    /// </summary>
    void sceneLoadProgress(float p) {
      slider.value = sceneLoadStart + p * sceneLoadRange;
    }

    /// <summary>
    /// The status text changes only when a label is given. The first call, for StartFetchConfigs,
    /// sets the slider to 0, before the scene band. Call n sets sceneLoadEnd + (n - 1) /
    /// REST_TOTAL_STEPS * restLoadRange. With five stages, n = 3 gives 0.7 + 2 / 5 * 0.3 = 0.82.
    /// </summary>
    void loadProgress(Option<string> statusText) {
      var stageCounter = currentStep;
      foreach (var statusText_ in statusText) status.text = statusText_;
      slider.value = 
        stageCounter == 0 
          ? 0f 
          : sceneLoadEnd + (stageCounter - 1f) / REST_TOTAL_STEPS * restLoadRange;
      if (Log.isDebug) Log.rdebug(
        $"[{nameof(Loader)} {nameof(loadProgress)}] step={stageCounter} slider={slider.value} {statusText}"
      );
      currentStep++;
    }

    /// <summary>
    /// Handed to the config wait as a function, which picks the cached or uncached limit in
    /// seconds.
    /// </summary>
    Duration configFetchMaxTime(bool hasCached) =>
      Duration.fromSeconds(hasCached ? waitForConfigsCachedS : waitForConfigsNotCachedS);

    [SerializeField] float waitForBackgroundFetchForCaching = 
      ObroViaLoader.DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING.seconds;

    /// <summary>
    /// Seconds Start waits for geocoding before continuing without it.
    /// </summary>
    [SerializeField] float waitForLocalGeocodingTimeout = 0.5f;
    [SerializeField] float waitForConfigsNotCachedS = ObroViaLoader.DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED.seconds;
    [SerializeField] float waitForConfigsCachedS = ObroViaLoader.DEFAULT_WAIT_FOR_CONFIGS_CACHED.seconds;

    /// <summary>
    /// withSpeedAds maps to the "advanced-" version and noSpeedAds to None, so no game config is
    /// fetched. Every other flavor maps to the "fkrs-" version.
    /// </summary>
    static Option<CfgVer> gameCfgVer {
      get {
        switch (FKRsGeneratedBuildInfo.flavor) {
          case GameFlavor.withSpeedAds:
            return new CfgVer($"advanced-{AdvancedMotoGameConfig.version}").some();
          case GameFlavor.noSpeedAds:
            return Option<CfgVer>.None;
          default:
            return new CfgVer($"fkrs-{FKRsGameConfig.version}").some();
        }
      }
    }

    /// <summary>
    /// Typed as A so it can fill a branch of a conditional expression. It throws only when that
    /// branch is reached.
    /// </summary>
    static A unknownFlavor<A>() => throws<A>(new ArgumentException($"Unknown game flavor: {FKRsGeneratedBuildInfo.flavor}"));

    /// <summary>
    /// The first yield lets the status text show before loading starts. Elapsed time counts from
    /// the moment after that yield.
    /// </summary>
    IEnumerator loadMain(LORVARELAnalytics analytics) {
      status.text = texts.loadingMainScene;
      yield return null;

      var startTime = Time.realtimeSinceStartup;
      Fn<Duration> elapsed = () => Duration.fromSeconds(Time.realtimeSinceStartup - startTime);

      progressEvent(0, elapsed(), analytics);
      var sceneLoading = SceneManager.LoadSceneAsync(mainScene.sceneName, LoadSceneMode.Additive);

      var progressEventIdx = 0;
      while (!sceneLoading.isDone) {
        // on progress callback
        while (progressEventIdx < eventsOnProgress.Length
               && sceneLoading.progress >= eventsOnProgress[progressEventIdx]) {
          progressEvent(UnityEngine.Mathf.RoundToInt(eventsOnProgress[progressEventIdx] * 100), elapsed(), analytics);
          progressEventIdx++;
        }
        // Unity scene load progress is between 0 and 0.9.
        sceneLoadProgress(sceneLoading.progress);
        yield return null;
      }
      // Reported after isDone, whichever thresholds fired inside the loop.
      progressEvent(100, elapsed(), analytics);
    }

    /// <summary>
    /// Yields after opening the stage so its label shows before the synchronous setup calls run.
    /// </summary>
    static IEnumerator mainLoaded(Main main, StageReporting<InitStageName> stageReporting) {
      stageReporting.start(InitStageName.MiscInit);
      yield return null;
      WaterSplash.init(main.splashGo, main.smokeGo);
      AudioPlayer.init(new AudioPlayer(main.audioBinding));
      main.rateUs.init();
      initGiftiz();
      stageReporting.finish(InitStageName.MiscInit);
    }

    /// <summary>
    /// Both reports read the stored session data before any write from the subscription below.
    /// Retention therefore sees the previous boot time, not this one.
    /// </summary>
    static void onBootup(LORVARELAnalytics analytics, Option<Age> playerAge, Option<Gender> gender) {
      var lastSessionDataPV = PrefVal.player.custom(
        "last-session-data", Option<LastSessionData>.None,
        SerializedRW.opt(LastSessionData.serializedRW)
      );

      var firstBootUpTime = PrefVal.player.dateTime(
        "first-bootup-date", DateTime.Now, true
      );

      // Registers entries each time the console is shown. They read the pref values captured here.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor(nameof(Loader));

        registrar.register("lastSessionDataPV", () => lastSessionDataPV);
        registrar.register("firstBootUpTime", () => firstBootUpTime);

        registrar.register("CIBuildInfo", () =>
          $"{CI.BUILD_REF} = {CI.BUILD_REF_V}\n" +
          $"{CI.BUILD_REF_NAME} = {CI.BUILD_REF_NAME_V}\n" +
          $"{CI.BUILD_ID} = {CI.BUILD_ID_V}\n" +
          $"{CI.PIPELINE_ID} = {CI.PIPELINE_ID_V}\n" +
          $"{CI.BUILD_NAME} = {CI.BUILD_NAME_V}\n" +
          $"{CI.BUILD_DATE} = {CI.BUILD_DATE_V}\n"
        );

        registrar.register(
          "Sprite Packer Build Texture Override",
          () => SpritePackerBuildSettings.textureOverride
        );
      };

      analytics.report(new AE_Retention(
        firstBootUpTime.value,
        lastSessionDataPV.value.map(d => d.lastBootup)
      ));
      TextureSize.registerTextureConsole();
      analytics.report(new AE_Bootup(lastSessionDataPV.value, playerAge, gender));
      // Falls back to LastSessionData.now on the first run, then stamps the current boot time.
      var lastSessionData = RxRef.a(lastSessionDataPV.value.getOrElse(() =>
        LastSessionData.now
      ).withLastBootup(DateTime.Now));
      lastSessionData.subscribe(lsd => {
        if (Log.isDebug) Log.rdebug($"Setting last session data to: {lsd}");
        lastSessionDataPV.value = lsd.some();
      });

      // Update last activity time every 30s instead of every screen change
      // to avoid lots of write to OS.
      ASync.EveryXSeconds(30, () => {
        lastSessionData.value = lastSessionData.value.withLastActivity(DateTime.Now);
        return true;
      });
    }

    /// <summary>
    /// Runs the main load sequence. Each stage's start and finish go through stageReporting, which
    /// moves the slider and opens and closes timing scopes.
    /// </summary>
    IEnumerator initialize(
      InitData initData, Option<Age> age, Option<Gender> gender, Action onFinish
    ) {
      var analytics = initData.analytics;
      // Starts by never ignoring back presses. The fallback-ad loop below can wrap it.
      var ignoreBackPresses = new ScreenController.IgnoreBackClicks(() => false);
      slider.gameObject.SetActive(true);
      logo.SetActive(true);
      status.text = texts.startInitialization;
      yield return null;
      
      onBootup(analytics, age, gender);

      analytics.report(new AE_ScreenView("Preload screen"));

      // Started here, so stage totals count from the start of initialization, not from app launch.
      total.Start();
      var _log = Log.defaultLogger;
      // The root scope opened here is closed near the end. Each stage's scope sits inside it and
      // reports its duration through registerTime.
      ITiming timing = new Timing(d => registerTime(d.scope, d.duration, analytics, $"stage={d.durationStr}"));
      timing.openScope("root");

      var stageReporting = new StageReporting<InitStageName>(
        // ReSharper disable once ImplicitlyCapturedClosure
        s => {
          loadProgress(stageNameToText(s));
          timing.openScope(s.ToString());
        },
        s => timing.closeScope()
      );

      // Reference point for the config wait, taken before the fetch starts.
      var startTime = Duration.fromSeconds(Time.realtimeSinceStartup);

      stageReporting.start(InitStageName.StartFetchConfigs);
      yield return null;
      var urls = LORVARELSettings.configurationUrls;
      // game-common is always fetched. The game config is fetched only when gameCfgVer returns
      // Some for the build flavor.
      var immediateConfigsData = new ImmediateConfigsData<ImmediateConfigData>(
        new ImmediateConfigData(
          "game-common", urls.gameCommon, new CfgVer($"game-common-{GameConfigCommon.version}")
        ).some(),
        gameCfgVer.map(ver => new ImmediateConfigData("game", urls.game, ver))
      );
      // Starts fetching before the scene loads, so the downloads overlap scene loading.
      var startFetchConfigsStage = ObroViaLoader.startFetchConfigs(
        Duration.fromSeconds(waitForBackgroundFetchForCaching), initData.deviceGeocoding, age,
        immediateConfigsData, urls.obroVia.some(), urls.xpromo, analytics, _log
      );
      stageReporting.finish(InitStageName.StartFetchConfigs);

      yield return loadMain(analytics);

      // If gameData is missing, the coroutine stops and the loader scene stays up.
      var main = FindObjectOfType<Main>();
      // Assert main.gameData
      if (!main.gameData) {
        Log.error($"{nameof(Main)}#{nameof(main.gameData)} is not set!");
        yield break;
      }

      yield return mainLoaded(main, stageReporting);

      stageReporting.start(InitStageName.WaitingForConfigs);
      yield return null;

      yield return startFetchConfigsStage.waitForImmediateCfgEnumerator(
        startTime, configFetchMaxTime, analytics, _log
      );
      stageReporting.finish(InitStageName.WaitingForConfigs);

      stageReporting.start(InitStageName.ParsingGameConfig);
      yield return null;

      // Game specific config stuff

      var gameDataFKROpt = F.opt(main.gameData as DataForGameTypeFKR);
      var baseChanceOpt = gameDataFKROpt.flatMap(data => data.baseCarWinningChanceOpt.value);
      var guaranteedCarUnlocksOpt =
        gameDataFKROpt
          .flatMap(data => data.guaranteedCarWinningAfterOpt.value)
          .map(ImmutableArray.Create<uint>);

      // Interstitials
      var interstitialFallbackControllerOpt =
        FallbackAdsModule.tryLoadController(analytics);
      // Each wrap captures the previous predicate, so back presses are ignored while the fallback
      // ad is displaying or while any earlier check says so.
      foreach (var controller in interstitialFallbackControllerOpt) {
        var old = ignoreBackPresses;
        ignoreBackPresses = new ScreenController.IgnoreBackClicks(() => controller.isDisplaying || old());
      }
      var interstitialCfgOpt = interstitialFallbackControllerOpt.map(controller =>
        new FallbackAdsCfg(() => controller.interstitialFn)
      );

      // Parse immediate configs here and start updating them in the background if necessary.
      var parsedGameCommonConfig = startFetchConfigsStage.parseConfigs(
        Config.configPathedParser("game", GameConfigCommon.parser), DefaultGameConfigs.common,
        Config.configPathedParser("game",
          FKRsGeneratedBuildInfo.flavor == GameFlavor.withSpeedAds
            ? AdvancedMotoGameConfig.parser.map(c => c as IImmediateConfig)
            : FKRsGeneratedBuildInfo.flavor == GameFlavor.noSpeedAds ?
            Config.constantParser(NoGameSpecificConfig.instance as IImmediateConfig) :
            FKRsGeneratedBuildInfo.flavor == GameFlavor.withFKRs
              ? FKRsGameConfig.parser.map(c => c as IImmediateConfig)
              : unknownFlavor<Config.Parser<IImmediateConfig>>()
        ),
        FKRsGeneratedBuildInfo.flavor == GameFlavor.withSpeedAds
          ? DefaultGameConfigs.advanced
          : (
            FKRsGeneratedBuildInfo.flavor == GameFlavor.noSpeedAds 
              ? NoGameSpecificConfig.instance as IImmediateConfig
              : FKRsGeneratedBuildInfo.flavor == GameFlavor.withFKRs
                ? DefaultGameConfigs.fkrs(baseChanceOpt, guaranteedCarUnlocksOpt)
                : unknownFlavor<IImmediateConfig>()
          ),
        GeneratedBuildInfo.bundleIdentifier, analytics, _log,
        interstitialCfgOpt, timing
      );
      if (!Assets.Code.Utils.TestingShortcuts.enabled) {
        var gameConfig = parsedGameCommonConfig.immediateConfigs.gameCommon;
        var fps = gameConfig.targetFPS;
        if (_log.isDebug()) _log.debug($"Setting target FPS to {fps}.");
        Application.targetFrameRate = fps;
      }
      else {
        if (_log.isDebug()) _log.debug($"Ignoring config FPS, because we are in development.");
      }

      DConsole.instance.onShow += dc => {
        var a = dc.registrarFor("FPS");
        a.register(nameof(Application.targetFrameRate), () => Application.targetFrameRate);

        // Adds presets of 15, 30, 45 and 60 fps. answer copies the loop value so each entry sets
        // its own rate.
        for (var debugFps = 15; debugFps <= 60; debugFps += 15) {
          var answer = debugFps;
          a.register($"target fps={debugFps}", () => {
            Application.targetFrameRate = answer;
            return answer;
          });
        }

        HUDFPS hudfps = null;
        a.register("Show FPS meter", () => hudfps = HUDFPS.create());
        // Hiding is offered only while a meter exists, because F.opt turns null into None.
        a.register("Hide FPS meter", () => F.opt(hudfps), _ => {
          UnityEngine.Object.Destroy(hudfps.gameObject);
          hudfps = null;
        });
      };

      Option<GreedyGamePromotion.Init> ggPromotion;
      {
        var packetZoomExperimentName = packetZoomUsed ? "PacketZoom" : "Non-PZ";
        // Produces "PacketZoom|name" or "Non-PZ|name" when the config names an experiment, and
        // just the prefix when it doesn't.
        var experimentName =
          parsedGameCommonConfig.immediateConfigs.gameCommon.analytics.experimentName
            .fold(
              packetZoomExperimentName, s => $"{packetZoomExperimentName}|{s}"
            ).some();
        if (_log.isDebug()) _log.debug($"Setting experiment name to {experimentName}");
        // Resolves the experiment-name future that analytics has held since afterGeocoding.
        initData.experimentNameP.complete(experimentName);

        DConsole.instance.onShow += dc => {
          var reg = dc.registrarFor($"parseConfigsStage");
          reg.register("gameCommon", () => parsedGameCommonConfig.immediateConfigs.gameCommon);
          reg.register("game", () => parsedGameCommonConfig.immediateConfigs.game);
          reg.register("deviceGeocoding", () => parsedGameCommonConfig.deviceGeocoding);

          // Registered only outside the editor. The first entry restores the current screen
          // resolution, and every entry switches to fullscreen.
          if (!Application.isEditor) {
            var sizes = new[] {
              new Size(2560, 1440),
              new Size(1920, 1080),
              new Size(1366, 768),
              new Size(1334, 750),
              new Size(1280, 720),
              new Size(1136, 640),
              new Size(854, 480),
              new Size(640, 360),
              new Size(2048, 1536),
              new Size(1024, 768),
              new Size(960, 720),
              new Size(800, 600),
              new Size(640, 480),
            };

            reg = dc.registrarFor("Change resolution");
            new Act<DConsoleRegistrar, string, Size>((reg_, text, res) => {
              reg_.register($"{text}: {res.width}x{res.height}", () => {
                if (_log.isDebug()) _log.debug($"Setting resolution to {res.width}x{res.height}");
                Screen.SetResolution(res.width, res.height, true);
              });
            })(reg, "Default resolution", Screen.currentResolution.mapVal(res => new Size(res.width, res.height)));
            foreach (var size in sizes) {
              new Act<DConsoleRegistrar, string, Size>((reg_, text, res) => {
                reg_.register($"{text}: {res.width}x{res.height}", () => {
                  if (_log.isDebug()) _log.debug($"Setting resolution to {res.width}x{res.height}");
                  Screen.SetResolution(res.width, res.height, true);
                });
              })(reg, "Set res to", size);
            }
          }
        };

        // if parseConfigsStage is configured to initLORVARELConfig before load - do it here.
        if (parsedGameCommonConfig.immediateConfigs.gameCommon.init.initLORVARELConfigAtNthLevelLoad == 0) {
          if (_log.isDebug()) _log.debug($"Trying to init LORVARELConfig at load.");
          parsedGameCommonConfig.lorvarelCfgSubsystem.tryInit();
        }

        stageReporting.finish(InitStageName.ParsingGameConfig);

        // Moves the reactive canvas to the main scene before the loader scene is unloaded.
        canvasRx.value = main.canvas;

        // Some only when a promotion is set, geocoding succeeded and the promotion has an init for
        // that country code.
        ggPromotion =
          from promotion in main.gameData.greedyGamePromotion.value
          from geo in initData.deviceGeocoding
          from init in promotion.initFor(geo.countryCode) 
          select init;

        yield return InitializationController.init(
          stageReporting, main, parsedGameCommonConfig, analytics, analyticsSettings, timing, _log,
          main.canvasCamera, controllerMouseCursor, cmcInScreens, age, gender,
          Settings.dataCollectionAllowed(age), ignoreBackPresses, initData.sweetPricing,
          ggPromotion
        );
      }

      // A separate stage, so collection time gets its own timing entry.
      stageReporting.start(InitStageName.GC);
      yield return null;
      GC.Collect();
      stageReporting.finish(InitStageName.GC);

      // This last loadProgress call shows the "loaded" text and advances the slider one more step.
      loadProgress(texts.loaded.some());
      yield return null;

      timing.closeScope();

      var loaderScene = SceneManager.GetSceneByName(SRScenes.Loader.name);
      // The cursor flag is restored only after the loader scene has finished unloading.
      yield return SceneManager.UnloadSceneAsync(loaderScene);
      cmcInLoader.value = true;
      onFinish?.Invoke();
    }

    static void initGiftiz() { }

    Option<string> stageNameToText(InitStageName name) =>
      texts.stageTexts.collectFirst(t => (t.stage == name).opt(t.text));

    /// <summary>
    /// Keeps start at or below end. For example, start 0.8 and end 0.6 both become 0.6.
    /// </summary>
    public void OnValidate() {
      sceneLoadStart = Math.Min(sceneLoadStart, sceneLoadEnd);
      sceneLoadEnd = Math.Max(sceneLoadStart, sceneLoadEnd);
    }
  }
}
