/*
 * Starts config downloads early in startup and later turns their results into parsed configs,
 * choosing for each config between a fresh network result, a cached copy and built-in defaults.
 * startFetchConfigs launches every fetch at once and returns a StartFetchConfigsStageResult
 * holding the pending futures and cache blobs. A caller can run waitForImmediateCfgEnumerator as a
 * coroutine to give the immediate configs time to arrive, then call parseConfigs. parseConfigs
 * resolves the immediate configs synchronously and wraps the ObroVia and xpromo configs in
 * delayed-init subsystems, which can be retried later and which also gate ads initialisation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.Init {
  public static class ObroViaLoader {
    /// <summary>
    /// Config names used as analytics and log labels; the xpromo name also keys its cache file.
    /// </summary>
    public const string CONFIG_NAME_OBROVIA = "obrovia";
    public const string CONFIG_NAME_TLPXPROMO = "tlpxpromo";

    /// <summary>
    /// Timeout handed to the fetcher for every network request started below.
    /// </summary>
    public static readonly Duration DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING = Duration.fromSeconds(120);
    public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED = Duration.fromSeconds(10);
    public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_CACHED = Duration.fromSeconds(3);
    
    #region Start fetch configs before everything

    /// <summary>
    /// Convenience overload that supplies the 120 second default timeout and reorders the arguments
    /// for the full overload.
    /// </summary>
    public static StartFetchConfigsStageResult startFetchConfigs(
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData, Option<LORVARELConfigFetcherUrls> xpromoUrls,
      Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge, Option<LORVARELConfigFetcherUrls> obroViaUrls,
      LORVARELAnalytics analytics, ILog log
    ) => startFetchConfigs(
      DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING, deviceGeocoding, playerAge, immediateConfigsData,
      obroViaUrls, xpromoUrls, analytics, log
    );

    /// <summary>
    /// Uses the persistent cache, and the real fetcher only when Parts.obrovia_config is on;
    /// otherwise a no-op fetcher is used, so immediate configs fall back to cache or defaults.
    /// </summary>
    public static StartFetchConfigsStageResult startFetchConfigs(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
      Option<LORVARELConfigFetcherUrls> obroViaUrls, Option<LORVARELConfigFetcherUrls> xpromoUrls,
      LORVARELAnalytics analytics, ILog log
    ) => startFetchConfigs(
      waitForBackgroundFetchForCaching, deviceGeocoding, playerAge, immediateConfigsData,
      obroViaUrls, xpromoUrls, analytics, PersistentDataCache.instance,
      Parts.obrovia_config ? LORVARELConfigFetcher.instance : LORVARELConfigFetcherNoOp.instance, log
    );

    /// <summary>
    /// Every fetch starts here, before anything waits on it; nothing blocks, and all results are
    /// handed back as futures plus the cache blobs that parseConfigs will later read and write.
    /// </summary>
    public static StartFetchConfigsStageResult startFetchConfigs(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
      Option<LORVARELConfigFetcherUrls> obroViaUrls, Option<LORVARELConfigFetcherUrls> xpromoUrls,
      LORVARELAnalytics analytics, Option<ICache<byte[]>> cacheOpt, ITLPConfigFetcher cfgFetcher, ILog log,
      ITimeContext __timeContext = null
    ) {
      // A null time context means the default one, which lets tests inject their own clock.
      var timeContext = __timeContext.orDefault();

      // Each immediate config gets a cache blob named after its config name and version (with no
      // sub-version) and a fetch started right away through fetchConfig, so analytics see a start
      // event for each one.
      var immediateCfgsData = immediateConfigsData.map(cfg => new StartFetchConfigsImmediateConfig(
        cfg.name,
        cacheOpt.map(c => c.blobFor(
          $"{cfg.name}-{LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(cfg.cfgVer, F.none<CfgSubVer>())}"
        )),
        fetchConfig(cfg.name, log, analytics, timeContext, () => {
          var future = cfgFetcher.fetch(
            cfg.cfgVer, deviceGeocoding, waitForBackgroundFetchForCaching, cfg.urls, playerAge, log
          );
          // Logged after the request is issued, so the request is not delayed by building the
          // message.
          if (log.isDebug()) log.debug(
            $"Fetching {cfg.name} configs for {cfg.cfgVer}, {deviceGeocoding}, " +
            $"timeout={waitForBackgroundFetchForCaching} from {cfg.urls.asDebugString()}"
          );
          return future;
        })
      ));

      // The ObroVia config is fetched only when URLs are given; it goes through fetchConfig so its
      // start and failure are reported to analytics.
      var obroViaConfigJsonFOpt = obroViaUrls.map(urls => fetchConfig(
        CONFIG_NAME_OBROVIA, log, analytics, timeContext,
        () => cfgFetcher.fetchObroViaCfg(waitForBackgroundFetchForCaching, urls, deviceGeocoding, playerAge, log)
      ));
      // The ObroVia cache blob is keyed by LORVARELConfig's version and sub-version, so a version
      // change reads and writes a different blob instead of reusing an older layout.
      var lorvarelCfgCache = cacheOpt.map(c => c.blobFor(
        $"lorvarel-{LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(LORVARELConfig.cfgVer, LORVARELConfig.cfgSubVersion.some())}"
      ));

      // Xpromo is fetched straight through LORVARELConfigFetcher rather than cfgFetcher or
      // fetchConfig, so it emits no fetch analytics and ignores the Parts switch.
      var xpromoConfigJsonFOpt = xpromoUrls.map(urls => LORVARELConfigFetcher.fetchConfig<ConfigJsonWithURL>(
        waitForBackgroundFetchForCaching, urls.urls, urls.checkServerHeaders,
        url => new ConfigFetcher.Urls(new Uri((string) url)),
        (cfg, fetchUrls) => new ConfigJsonWithURL(cfg, fetchUrls),
        log
      ));
      var xpromoCfgCache = cacheOpt.map(c => c.blobFor(
        LORVARELConfigsWithURLOps.instance.cacheFileNameFor(CONFIG_NAME_TLPXPROMO)
      ));

      // Missing URLs become futures that never complete, so later stages see no network value and
      // rely on the cache alone.
      return new StartFetchConfigsStageResult(
        immediateCfgsData, lorvarelCfgCache, deviceGeocoding,
        obroViaConfigJsonFOpt.getOrElse(
          Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled
        ),
        xpromoConfigJsonFOpt.getOrElse(
          Future.unfulfilled<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>>()
        ),
        xpromoCfgCache
      );
    }

    /// <summary>
    /// Wraps a fetch with reporting: a FetchStart event goes out before the request, and on
    /// completion the elapsed time since start is logged; only failures send a second analytics
    /// event, successes are only logged.
    /// </summary>
    static Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchConfig(
      string name, ILog log, LORVARELAnalytics analytics, ITimeContext timeContext,
      Fn<Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>> fetch
    ) {
      var startTime = timeContext.passedSinceStartup;
      analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchStart, name));
      var future = fetch();
      future.onComplete(e => {
        var time = timeContext.passedSinceStartup - startTime;
        e.voidFold(
          fail => {
            analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchFailed, name));
            if (log.isInfo()) log.info($"Config {name} fetch failed in {time}: {fail}");
          },
          _ => {
            if (log.isInfo()) log.info($"Config {name} fetch completed in {time}");
          }
        );
      });
      return future;
    }

    /// <summary>
    /// Per-config record of an immediate fetch: its name, the optional blob used to cache it and
    /// the pending network future.
    /// </summary>
    [Serializable] public struct StartFetchConfigsImmediateConfig {
      public readonly string name;
      public readonly Option<ICachedBlob<byte[]>> cache;
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future;

      public StartFetchConfigsImmediateConfig(
        string name, 
        Option<ICachedBlob<byte[]>> cache, 
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future
      ) {
        this.name = name;
        this.cache = cache;
        this.future = future;
      }

      /// <summary>
      /// True only when a cache blob exists and already holds data; with no cache at all this is
      /// false.
      /// </summary>
      public bool cached => cache.exists(a => a.cached);
    }

    [Serializable] public struct StartFetchConfigsStageResult {
      /// <summary>
      /// Lets the caller decide how long to wait for a config depending on whether a cached copy
      /// exists to fall back on.
      /// </summary>
      public delegate Duration ConfigFetchMaxTime(bool isCached);

      public readonly ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData;
      public readonly Option<ICachedBlob<byte[]>> lorvarelCfgCache;
      public readonly Option<ICachedBlob<byte[]>> xpromoCfgCache;

      public readonly Option<GeocodeResult> deviceGeocoding;
      
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> obroViaConfigJsonF;
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF;

      public StartFetchConfigsStageResult(
        ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData, 
        Option<ICachedBlob<byte[]>> lorvarelCfgCache, Option<GeocodeResult> deviceGeocoding, 
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> obroViaConfigJsonF, 
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF, 
        Option<ICachedBlob<byte[]>> xpromoCfgCache
      ) {
        this.immediateCfgsData = immediateCfgsData;
        this.lorvarelCfgCache = lorvarelCfgCache;
        this.deviceGeocoding = deviceGeocoding;
        this.obroViaConfigJsonF = obroViaConfigJsonF;
        this.xpromoConfigJsonF = xpromoConfigJsonF;
        this.xpromoCfgCache = xpromoCfgCache;
      }

      /// <summary>
      /// Coroutine that holds startup until every immediate config future has a value or the
      /// longest allowed wait has passed, then logs each config's state. The struct is copied into
      /// self because lambdas inside a struct method cannot capture this.
      /// </summary>
      public IEnumerator waitForImmediateCfgEnumerator(Duration startRealtime, ConfigFetchMaxTime configFetchMaxTime, 
        LORVARELAnalytics analytics, ILog log, ITimeContext timeContext = null
      ) {
        var self = this;
        var timeContext_ = timeContext.orDefault();
        // Returns a predicate that stays true while at least one immediate config future still has
        // no value.
        Func<bool> isNotAnyConfigFetched() => 
          () => self.immediateCfgsData.Any(a => a.future.value.isNone);

        if (Parts.obrovia_config) {
          // The wait limit is the maximum budget over all immediate configs, so one uncached
          // config sets the limit for all; with budgets of 3 and 10 seconds the loop waits at most
          // 10.
          Option<Duration> toWaitMaxOption() =>
            self.immediateCfgsData
              .map(cfg => configFetchMaxTime(cfg.cached))
              .max(Duration.comparable);

          var toWaitMaxOpt = toWaitMaxOption();
          // No immediate configs means there is nothing to wait for, and nothing is logged.
          if (toWaitMaxOpt.isNone) yield break;
          var toWaitMax = toWaitMaxOpt.get;

          var isNotFetched = isNotAnyConfigFetched();

          // Stop waiting when all configs are fetched or the time is up
          var waitForSecondsRealtimeReuseable = new WaitForSecondsRealtimeReusable(0.2f); 
          // Elapsed time is measured from startRealtime on the same clock, so time spent before
          // the coroutine began counts against the limit; the condition is rechecked every 0.2
          // seconds of real time.
          while (isNotFetched() && ((timeContext_).passedSinceStartup - startRealtime) <= toWaitMax) {
            yield return waitForSecondsRealtimeReuseable;
          }

          // Log the status of each of the configs.
          foreach (var cfg in self.immediateCfgsData) reportConfigState(cfg.name, cfg.future, log);
        }
      }

      /// <summary>
      /// Prints "not loaded" while the future is pending, otherwise the fetch error or "loaded";
      /// the message is built only at info level.
      /// </summary>
      static void reportConfigState(string name, Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> configF, ILog log) {
        if (log.isInfo()) {
          string result = configF.value.fold("not loaded", e => 
            e.fold(err => $"error: {err}", _ => "loaded")
          );
          log.info($"Config {name}: {result}");
        }
      }

      /// <summary>
      /// Where a config's value came from; each source maps to its own analytics event kind.
      /// </summary>
      public enum Source : byte { Net, Cache, Defaults };

      /// <summary>
      /// Must run after the wait stage for network results to count: immediate configs read their
      /// futures' current values now, and anything still pending is replaced by its cached copy or
      /// the defaults.
      /// </summary>
      public IParseConfigsStageResult<GameCommonCfg, GameCfg> parseConfigs
      <GameCommonCfg, GameCfg>(
        Config.Parser<GameCommonCfg> gameCommonCfgParser, GameCommonCfg defaultGameCommonCfg,
        Config.Parser<GameCfg> gameCfgParser, GameCfg defaultGameCfg,
        string selfBundleIdentifier, LORVARELAnalytics analytics, ILog log, Option<FallbackAdsCfg> fallbackAdsCfg,
        ITiming timing = null
      ) {
        // A missing timing becomes a no-op, and timing output is kept only at debug log level.
        timing = timing ?? TimingNoOp.instance;
        timing = timing.ifLogLevel(Log.Level.DEBUG, log);
        var self = this;

        /*
         * Note that we're trying to parse the config, even if its' fetch from the net
         * has failed. Existence of the config doesn't determine anything. Only 
         * ability to parse it does.
         * This completely solves the problem of how to handle LORVAREL server failures, 
         * or Heroku deployment.
         */

        var lorvarelCfgFetchF = self.obroViaConfigJsonF.dropError();
        // The parser ignores the source and builds LORVARELConfig from the JSON plus geocoding,
        // fallback ads settings and timing.
        var lorvarelCfgSubsystem = initSubsystem(
          CONFIG_NAME_OBROVIA, lorvarelCfgFetchF, lorvarelCfgCache,
          LORVARELConfigsWithURLAndCfgVerCacheOps.instance,
          a => a.configJson, ConfigJsonWithURLAndCfgVer.reportStr, ConfigJsonWithURLAndCfgVer.fetchStr,
          _ => Config.configParser.flatMapTry(
            (path, cfg) => new LORVARELConfig(cfg, self.deviceGeocoding, fallbackAdsCfg, timing)
          ),
          analytics, timing, log
        );

        // As with ObroVia, only a successful result reaches the subsystem; while this future has
        // no value, the subsystem reads its cached copy.
        var xpromoCfgFetchF = self.xpromoConfigJsonF.dropError();
        var xpromoCfgSubsystem = initSubsystem(
          CONFIG_NAME_TLPXPROMO, xpromoCfgFetchF, xpromoCfgCache,
          LORVARELConfigsWithURLOps.instance,
          a => a, ConfigJsonWithURL.reportStr, ConfigJsonWithURL.fetchStr,
          cfgSrc => {
            // xpromo contains new images, there they want the folder where config
            // is located to be the base url.
            var baseUrl = new Url(new Uri(cfgSrc.urls.fetchUrl, ".").AbsoluteUri);
            return TLPXPromoConfig.parser(baseUrl, selfBundleIdentifier.some());
          },
          analytics, timing, log
        );

        // For each immediate config: its name, the resolved source and value if any, and its cache
        // blob for writing back after a successful parse.
        var cfgSrcOpts = self.immediateCfgsData.map(
          cfg => F.t(cfg.name,
            getOrTryRecoverFromCache(cfg.future.value, cfg.cache, log, 
              LORVARELConfigsWithURLAndCfgVerCacheOps.instance
            ), 
            cfg.cache
          )
        );

        // If an entry is absent the default is used without an analytics event; otherwise one
        // InitFromNet, InitFromCache or InitFromDefaults event is sent by the source finally used.
        var immediateCfgs = new ImmediateConfigs<GameCommonCfg, GameCfg>(
          gameCommon: cfgSrcOpts.gameCommon.fold(defaultGameCommonCfg,
            data =>
              analyticsReportInit(analytics, data._1,
                parseOrDefaults(data._2, data._3, gameCommonCfgParser, defaultGameCommonCfg, log, timing)
              )
          ),
          game: cfgSrcOpts.game.fold(defaultGameCfg,
            data =>
              analyticsReportInit(analytics, data._1,
                parseOrDefaults(data._2, data._3, gameCfgParser, defaultGameCfg, log, timing)
              )
          )
        );

        // The constructor also registers both subsystems with the debug console.
        return new ParseConfigsStageResult<GameCommonCfg, GameCfg>(
          lorvarelCfgSubsystem, immediateCfgs, self.deviceGeocoding,
          xpromoCfgSubsystem
        );
      }

      /// <summary>
      /// Builds a subsystem whose input is the network value if it has arrived, else the cached
      /// copy. Each init parses the input and caches it on success. Only the first attempt sends an
      /// analytics event, with the source kind or InitFail; firstTry is captured, so it is shared
      /// by all retries of this subsystem.
      /// </summary>
      static IDelayedInitSubsystem<Ret> initSubsystem<In, Ret>(
        string configName,
        Future<In> future, Option<ICachedBlob<byte[]>> cacheOpt, LORVARELCacheOpsBase<In> cacheOps, Fn<In, ConfigJsonWithURL> extract,
        Str<In> reportStr, Str<In> fetchStr, Fn<In, Config.Parser<Ret>> parser,
        LORVARELAnalytics analytics, ITiming timing, ILog log
      ) {
        var firstTry = true;
        return DelayedInitSubsystem.a(
          () => readCacheInit(future, cacheOpt.flatMap(blob => cacheOps.read(blob, log))),
          inT => {
            timing.openScope(configName);
            // The parser is chosen per input, which is what lets xpromo derive its base URL from
            // the input's own fetch URL.
            var cfgOpt = parseAndCacheConfig(
              inT._2, extract, reportStr, fetchStr, parser(inT._2), 
              cacheOpt, cacheOps, log, timing
            );
            
            if (firstTry) {
              analytics.report(new AE_Loader_Config(
                cfgOpt.isSome ? analyticsKind(inT._1) : AE_Loader_Config.Kind.InitFail, configName
              ));
              firstTry = false;
            }
            // A full collection is forced after each attempt, even a failed one.
            GC.Collect();
            timing.closeScope();

            return cfgOpt;
          },
          configName, log, analytics
        );
      } 

      /// <summary>
      /// The network value takes precedence; the cache is consulted only when the future has no
      /// value yet.
      /// </summary>
      static Option<Tpl<Source, A>> readCacheInit<A>(Future<A> netFtr, Option<A> cacheOpt) => 
        netFtr.value.map(cfg => F.t(Source.Net, cfg)) ||
        cacheOpt.map(cfg => F.t(Source.Cache, cfg));

      /// <summary>
      /// Sends the event for the source the config actually came from, then returns the bare
      /// config.
      /// </summary>
      static A analyticsReportInit<A>(LORVARELAnalytics analytics, string name, Tpl<Source, A> t) {
        var source = t._1;
        analytics.report(new AE_Loader_Config(analyticsKind(source), name));
        return t._2;
      }

      /// <summary>
      /// A source that parses keeps its tag; a missing source or a failed parse yields Defaults
      /// with the default value, so a corrupt cached copy leads to defaults rather than an error.
      /// </summary>
      static Tpl<Source, A> parseOrDefaults<A>(
        Option<Tpl<Source, ConfigJsonWithURLAndCfgVer>> cfgSrcOpt, 
        Option<ICachedBlob<byte[]>> cacheOpt,
        Config.Parser<A> parser, A defaultValue, 
        ILog log, ITiming timing
      ) => 
        cfgSrcOpt.flatMap(
          cfgSrcT => parseAndCacheConfig(
            cfgSrcT._2, a => a.configJson, ConfigJsonWithURLAndCfgVer.reportStr, ConfigJsonWithURLAndCfgVer.fetchStr, parser,
            cacheOpt, LORVARELConfigsWithURLAndCfgVerCacheOps.instance, 
            log, timing
          ).map(cfg => F.t(cfgSrcT._1, cfg))
        ).getOrElse(() => F.t(Source.Defaults, defaultValue));

      /// <summary>
      /// Parse errors are logged against the report form of the source and successes against the
      /// fetch form; the full parsed value is printed only at verbose level.
      /// </summary>
      static Option<A> parseConfig<Src, A>(
        Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, Str<Src> reportStr, Str<Src> fetchStr, Config.Parser<A> parser, 
        ILog log, ITiming timing
      ) {
        var cfgSrcUrls = extract(cfgSrc);
        var parseRes = LORVARELConfigCreator.apply(cfgSrcUrls, parser, timing);
        {
          foreach (var err in parseRes.leftValue) 
            if (log.isError()) log.error($"Error while parsing config from {reportStr.asString(cfgSrc)}: {err}");
        }
        var datumOpt = parseRes.rightValue;
        {
          foreach (var datum in datumOpt) 
            if (log.isVerbose()) log.verbose($"Config {typeof (A)} from {fetchStr.asString(cfgSrc)} read: {datum}");
            else if (log.isDebug()) log.debug($"Config {typeof (A)} from {fetchStr.asString(cfgSrc)} read");
        }
        return datumOpt;
      }
      
      /// <summary>
      /// Writes the source to the cache only after it parsed, so unparsable data never replaces a
      /// good cached copy; a config read from the cache is written back as well.
      /// </summary>
      static Option<A> parseAndCacheConfig<Src, A>(
        Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, Str<Src> reportStr, Str<Src> fetchStr, Config.Parser<A> parser,
        Option<ICachedBlob<byte[]>> cacheBlobOpt, LORVARELCacheOpsBase<Src> ops,
        ILog log, ITiming timing
      ) {
        timing.openScope("parse cfg");
        var cfgOpt = parseConfig(cfgSrc, extract, reportStr, fetchStr, parser, log, timing);
        timing.closeScope();

        timing.openScope("cache cfg");
        if (cfgOpt.isSome) {
          foreach (var blob in cacheBlobOpt) ops.store(blob, cfgSrc, log);
        }
        else {
          if (log.isDebug()) log.debug($"Not caching to {cacheBlobOpt}, because config couldn't be parsed.");
        }
        timing.closeScope();

        return cfgOpt;
      }

      static AE_Loader_Config.Kind analyticsKind(Source s) {
        switch (s) {
          case Source.Net: return AE_Loader_Config.Kind.InitFromNet;
          case Source.Cache: return AE_Loader_Config.Kind.InitFromCache;
          case Source.Defaults: return AE_Loader_Config.Kind.InitFromDefaults;
          default:
            // Any value outside the three declared sources is passed to F.matchErr instead of
            // being mapped.
            return F.matchErr<AE_Loader_Config.Kind>(nameof(Source), s.ToString());
        }
      }

      /// <summary>
      /// A successful network result wins. A failed or pending fetch falls back to the cache blob,
      /// and whatever that read returns, even nothing, is final. With no blob the result is None,
      /// which later becomes the defaults.
      /// </summary>
      static Option<Tpl<Source, A>> getOrTryRecoverFromCache<A>(
        Option<Either<LORVARELConfigFetcher.Failure, A>> configOpt, 
        Option<ICachedBlob<byte[]>> cachedBlobOpt, 
        ILog log,
        LORVARELCacheOpsBase<A> lorvarelCache
      ) {
        foreach (var cfgE in configOpt.flatMap(a => a.rightValue))
          return F.some(F.t(Source.Net, cfgE));

        foreach (var cachedBlob in cachedBlobOpt) {
          var cfgOpt = lorvarelCache.read(cachedBlob, log);
          return cfgOpt.map(s => F.t(Source.Cache, s));
        }

        return Option<Tpl<Source, A>>.None;
      }
    }
    #endregion

    #region Parse configs

    /// <summary>
    /// What parsing hands to the rest of startup: the two delayed config subsystems, the resolved
    /// immediate configs, the geocoding and a way to start ads on top of the ObroVia config.
    /// </summary>
    public interface IParseConfigsStageResult<GameCommonCfg, GameCfg> {
      IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem { get; }
      IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem { get; }
      ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs { get; }
      Option<GeocodeResult> deviceGeocoding { get; }
      IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
        ObroVia obrovia, Option<ITiming> timing, Option<LORVARELAds> editorLORVARELAds, AdTargetingData targetingData,
         ILog log, LORVARELAnalytics analytics, bool somethingEverPurchased
      );
    }

    public class ParseConfigsStageResult<GameCommonCfg, GameCfg> : IParseConfigsStageResult<GameCommonCfg, GameCfg> {
      public IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem { get; }
      public IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem { get; }
      public ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs { get; }
      public Option<GeocodeResult> deviceGeocoding { get; }

      public ParseConfigsStageResult(
        IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem, 
        ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs, 
        Option<GeocodeResult> deviceGeocoding,
        IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem
      ) {
        this.lorvarelCfgSubsystem = lorvarelCfgSubsystem;
        this.immediateConfigs = immediateConfigs;
        this.deviceGeocoding = deviceGeocoding;
        this.lorvarelXPromoCfgSubsystem = lorvarelXPromoCfgSubsystem;
        
        registerSubsystemToDConsole("lorvarelCfgSubsystem", lorvarelCfgSubsystem);
        registerSubsystemToDConsole("lorvarelXPromoCfgSubsystem", lorvarelXPromoCfgSubsystem);
      }

      /// <summary>
      /// The handler runs every time the console is shown, adding a view of the subsystem's current
      /// result and a command that retries its init.
      /// </summary>
      void registerSubsystemToDConsole<A>(string name, IDelayedInitSubsystem<A> subsystem) {
        DConsole.instance.onShow += dc => {
          var dconsole = dc.registrarFor(name);
          dconsole.register("current", () => subsystem.future.value);
          dconsole.register("try init", subsystem.tryInit);
        };
      }
      
      /// <summary>
      /// Ads depend on the ObroVia config: each attempt first calls tryInit on the config
      /// subsystem, so ads start only once a config has been parsed, and never when
      /// Parts.obrovia_ads is off.
      /// </summary>
      public IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
        ObroVia obrovia, Option<ITiming> timing, Option<LORVARELAds> editorLORVARELAds, AdTargetingData targetingData,
        ILog log, LORVARELAnalytics analytics, bool somethingEverPurchased
      ) {
        var adsSubsystem = DelayedInitSubsystem.a(
          () => Parts.obrovia_ads ? lorvarelCfgSubsystem.tryInit() : Option<LORVARELConfig>.None,
          cfg => {
            // The initializer's result is always treated as a success, so once a config exists ads
            // init is not retried.
            var adsOpt = LORVARELAdsInitializer.initialize(
              cfg, obrovia.analytics, timing, log, somethingEverPurchased, targetingData, editorLORVARELAds
            ).some();
            GC.Collect();
            return adsOpt;
          },
          "tlpads", log, analytics
        );
        registerSubsystemToDConsole("lorvarelAdsSubsystem", adsSubsystem);
        return adsSubsystem;
      }
    }
    #endregion
  }
}
