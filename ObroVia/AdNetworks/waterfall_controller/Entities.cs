/*
 * Provides state queries for ad networks and ad statuses, built on type tests and Option values,
 * plus the configuration types for the ad waterfall. The waterfall config reads controller timings
 * and a "networks" list from one config object. Each list entry gives an ad network and a repeat
 * count, and the entries are expanded in order into a flat list. Strict parsing requires each
 * entry's "ad-net". The lenient parser gives no networks for an entry when no network is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
	public static class AdNetworkState {
		public static IAdNetworkState<A> ready<A>(A a) => new AdNetworkState<A>.Ready(a);

		/// <summary>
		/// This depends only on a value being present, whatever finished says.
		/// </summary>
		public static bool isReady<A>(this IAdNetworkState<A> state) => state.value.isSome;
		/// <summary>
		/// This needs both conditions; an unfinished state with no value counts as fetching, not as
		/// no ad.
		/// </summary>
		public static bool noAd<A>(this IAdNetworkState<A> state) =>
			state.finished && state.value.isNone;

		public static bool isStarted<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Started;
		public static bool isDelayed<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.StartedDelayed;
		public static bool isConsuming<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Retrieved;
		public static bool isFetching<A>(this IAdNetworkState<A> state) => !state.finished;
	}

	public static class AdStatus {
		///<summary>Gets ad value if it exists.</summary>
		public static Option<A> gotAdValue<A>(this IAdStatus<A> state) =>
			(state as AdStatus<A>.GotAd).opt().map(got => got.value);

		public static bool isGotAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.GotAd;
		public static bool isNoAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.Failure;

		public static Option<AdStatus<A>.Failure> asFailure<A>(this IAdStatus<A> state) =>
			(state as AdStatus<A>.Failure).opt();

		public static bool isAdExpired<A>(this IAdStatus<A> state) => state is AdStatus<A>.AdExpired;

		///<summary>
		/// If this is a GotAd state, transforms current ad value with selector.
		/// If this isn't a GotAd state, returns it unchanged.
		/// </summary>
		public static IAdStatus<A> mapGotAd<A>(this IAdStatus<A> state, Fn<A, A> f) =>
			state.gotAdValue().fold(state, value => AdStatus<A>.GotAd.a(f(value)));
	}

	public class AdWaterfallControllerConfig {
		public readonly Duration adFetchTimeout;
		public readonly Duration resetMinPeriod;

		public AdWaterfallControllerConfig(Duration adFetchTimeout, Duration resetMinPeriod) {
			this.adFetchTimeout = adFetchTimeout;
			this.resetMinPeriod = resetMinPeriod;
		}

		public override string ToString() =>
			$"{nameof(AdWaterfallControllerConfig)}[" +
			$"{nameof(adFetchTimeout)}: {adFetchTimeout}, " +
			$"{nameof(resetMinPeriod)}: {resetMinPeriod}" +
			"]";

		/// <summary>
		/// Both durations are read as keys of the object being parsed, and each is required by get.
		/// </summary>
		public static Config.Parser<AdWaterfallControllerConfig> parser =
			Config.configParser.flatMapTry((_, cfg) => new AdWaterfallControllerConfig(
				cfg.get("ad-fetch-timeout", Duration.configParser),
				cfg.get("reset-min-period", Duration.configParser)
			));
	}

	public struct AdWaterfallConfig {
		public readonly AdWaterfallControllerConfig controllerConfig;
		public readonly ImmutableList<AdNetwork> networks;

		public AdWaterfallConfig(AdWaterfallControllerConfig controllerConfig, ImmutableList<AdNetwork> networks) {
			this.controllerConfig = controllerConfig;
			this.networks = networks;
		}

		public AdWaterfallConfig withNetworks(ImmutableList<AdNetwork> networks) =>
			new AdWaterfallConfig(controllerConfig, networks);

		public override string ToString() =>
			$"{nameof(AdWaterfallConfig)}[" +
			$"{controllerConfig}, " +
			$"{nameof(networks)}: {networks.mkStringEnum(", ", "[", "]")}" +
			"]";

		/// <summary>
		/// This is a linear scan of the expanded list. A network listed with a positive repeat
		/// count is enabled, while an entry with times 0 adds nothing and so does not enable it.
		/// </summary>
		public bool networkEnabled(AdNetwork network) => networks.Contains(network);

		static Config.Parser<IEnumerable<AdNetwork>> waterfallEntryParser(bool strict) =>
			Config.configParser.flatMapTry((path, cfg) => {
				// Strict mode wraps the required get in Some so that both branches yield an
				// Option.
				var maybeAdNet = strict
					? cfg.get<AdNetwork>("ad-net", AdNetwork_.cfgParser).some()
					: cfg.optGet<AdNetwork>("ad-net", AdNetwork_.cfgParser);
				// The foreach acts as "if present" and returns on its only iteration. Example:
				// ad-net X with times 3 gives X, X, X.
				foreach (var adNet in maybeAdNet) {
					var times = cfg.getInt("times");
					return Enumerable.Repeat(adNet, times);
				}
				return Enumerable.Empty<AdNetwork>();
			});

		/// <summary>
		/// Per-entry sequences are concatenated in config order. Example: entries A×2 then B×1 give
		/// the list A, A, B.
		/// </summary>
		static Config.Parser<ImmutableList<AdNetwork>> networksParser(bool strict) =>
			Config.immutableListParser(waterfallEntryParser(strict)).map(
				l => l.flatten().ToImmutableList()
			);

		static Config.Parser<AdWaterfallConfig> parser(bool strict) =>
			Config.configParser.flatMapTry((_, cfg) => new AdWaterfallConfig(
				cfg.as_<AdWaterfallControllerConfig>(AdWaterfallControllerConfig.parser),
				cfg.get("networks", networksParser(strict))
			));

		/// <summary>
		/// The two parsers differ only in whether each entry's "ad-net" is required or optional.
		/// </summary>
		public static Config.Parser<AdWaterfallConfig> strictParser = parser(true);
		public static Config.Parser<AdWaterfallConfig> ignoreUnknownNetworksParser = parser(false);
	}
}
