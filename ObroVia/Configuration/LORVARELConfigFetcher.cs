/*
 * Fetches a versioned config over HTTP. fetch builds a query from the version, country and player
 * age, and fetchConfig tries the urls one at a time. Each failure, whether a request error or a
 * non-JSON answer when headers are checked, is recorded before the next url is tried. The first
 * good answer is wrapped with the urls it came from. One timeout bounds the whole chain, not each
 * url; the no-op fetcher returns futures named unfulfilled.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Data;
using UnityEngine;

namespace com.beltelor.ObroVia.Configuration {
  public interface ITLPConfigFetcher {
    Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration timeout, LORVARELConfigFetcherUrls urls,
      Option<Age> playerAge, ILog log
    );

    Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchObroViaCfg(
      Duration timeout, LORVARELConfigFetcherUrls urls, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ILog log
    );
  }

  /// <summary>
  /// Fetches a config from the first of its urls that answers (with a JSON content type, where the urls ask the server
  /// headers checked), within the time given.
  /// </summary>
  public class LORVARELConfigFetcher : ITLPConfigFetcher {
    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcher();
    LORVARELConfigFetcher() { }

    public struct Failure {
      public readonly ImmutableList<string> errors;
      public Failure(ImmutableList<string> errors) { this.errors = errors; }
      public override string ToString() => $"{nameof(Failure)}{errors.mkStringEnum()}";
    }

    public Future<Either<Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration timeout, LORVARELConfigFetcherUrls urls,
      Option<Age> playerAge, ILog log
    ) {
      // Version "2", country LT and age 12 give "?version=2&country=LT&age=12"; a missing country
      // or age leaves its part out.
      var query =
        $"?version={Uri.EscapeDataString(cfgVer.value)}" +
        deviceGeocoding.fold("", geo => $"&country={geo.countryCode}") +
        playerAge.fold("", age => $"&age={age.value}");
      return fetchConfig(
        timeout, urls.urls, urls.checkServerHeaders, url => new ConfigFetcher.Urls(new Uri(url + query)),
        (json, fetchUrls) => new ConfigJsonWithURLAndCfgVer(new ConfigJsonWithURL(json, fetchUrls), cfgVer), log
      );
    }

    public Future<Either<Failure, ConfigJsonWithURLAndCfgVer>> fetchObroViaCfg(
      Duration timeout, LORVARELConfigFetcherUrls urls, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ILog log
    ) => fetch(LORVARELConfig.cfgVer, deviceGeocoding, timeout, urls, playerAge, log);

    /// <summary>
    /// The timeout runs in real time over all attempts together. When it expires the result is a
    /// Failure holding only the timeout message, and the errors from urls already tried are not
    /// included.
    /// </summary>
    public static Future<Either<Failure, A>> fetchConfig<A>(
      Duration timeout, ImmutableArray<Url> urls, bool checkServerHeaders, Fn<Url, ConfigFetcher.Urls> toFetchUrls,
      Fn<string, ConfigFetcher.Urls, A> create, ILog log
    ) =>
      fetchFrom(urls, 0, ImmutableList<string>.Empty, checkServerHeaders, toFetchUrls, create, log)
        .timeout(timeout, TimeContext.realTime)
        .map(e => e.fold(
          timedOut => F.left<Failure, A>(new Failure(ImmutableList.Create($"no answer in {timedOut.duration}"))),
          fetched => fetched
        ));

    static Future<Either<Failure, A>> fetchFrom<A>(
      ImmutableArray<Url> urls, int index, ImmutableList<string> errors, bool checkServerHeaders,
      Fn<Url, ConfigFetcher.Urls> toFetchUrls, Fn<string, ConfigFetcher.Urls, A> create, ILog log
    ) {
      // Past the last url every attempt has failed, and the errors, one per url in order, become
      // the Failure; with no urls the list is empty.
      if (index >= urls.Length) return Future.successful(F.left<Failure, A>(new Failure(errors)));
      var fetchUrls = toFetchUrls(urls[index]);
      if (log.isDebug()) log.debug($"Fetching config from {fetchUrls.fetchUrl}");
      // Records this url's error under its report url, then tries the next index.
      // ImmutableList.Add returns a new list, so each step carries the errors gathered so far.
      Fn<string, Future<Either<Failure, A>>> next = error => fetchFrom(
        urls, index + 1, errors.Add($"{fetchUrls.reportUrl}: {error}"), checkServerHeaders, toFetchUrls, create, log
      );
      return ASync.wwwFuture(new WWW(fetchUrls.fetchUrl.AbsoluteUri)).asNonCancellable().flatMap(e => e.fold(
        err => next(err.error),
        www => checkServerHeaders && !www.responseHeaders.get("CONTENT-TYPE").exists(t => t.StartsWith("application/json"))
          ? next("not a JSON answer")
          : Future.successful(new Either<Failure, A>(create(www.text, fetchUrls)))
      ));
    }
  }

  /// <summary>Used when the build fetches no configs: the fetch never answers, so the cache or the defaults are used.</summary>
  public class LORVARELConfigFetcherNoOp : ITLPConfigFetcher {
    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcherNoOp();
    LORVARELConfigFetcherNoOp() { }

    public Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration timeout, LORVARELConfigFetcherUrls urls,
      Option<Age> playerAge, ILog log
    ) => Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled;

    public Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchObroViaCfg(
      Duration timeout, LORVARELConfigFetcherUrls urls, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ILog log
    ) => Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled;
  }
}
