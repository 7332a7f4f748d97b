/*
 * Sets up the Android ad network provider for YouAPPi interstitial video. Its setup step starts
 * the bridge with the configured app token and creates one listener. It keeps that listener in
 * FactoryData so the ad-building step can use the same instance. The ad-building step turns the
 * listener's callbacks into shown, clicked and closed events for a new ad.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
	public class YouAPPiVideoAdNet {
		public const AdNetwork NETWORK = AdNetwork.YouAPPiVideo;

		public static readonly AdNetworkProvider.IFactory factory =
			new AdNetworkProvider.Factory<FactoryData>(
				AdNetwork.YouAPPiVideo,
				new[] { RuntimePlatform.Android },
				initData => {
					YouAPPiAdNet.Bridge.init(initData.cfg.youappi.appToken);
					// This single listener is shared by the logging registration, every debug
					// console test ad and the ad built later, so they all see the same callbacks.
					var listener = new YouAPPiAdNet.InterstitialVideoListener();
					// The logging flag is read once, at setup, so turning it on later does not
					// register logging here.
					if (ObroVia.adNetworkLogging.value) {
						YouAPPiAdNet.registerInterstitialVideoListener(
							NETWORK, "interstitialVideo", listener
						);
					}
					// This handler runs on every console show and registers a way to build a fresh
					// test ad under the network's string name.
					LORVARELLib.Components.DebugConsole.DConsole.instance.onShow += dc => {
						var registrar = dc.registrarFor(AdNetwork_.str.asString(NETWORK));
						YouAPPiAdNet.registerAdToDConsole(registrar, () =>
							new YouAPPiAdNet.InterstitialVideo(listener),
							$"{nameof(YouAPPiAdNet.InterstitialVideo)}"
						);
					};

					return AdNetworkProviderHelpers.createData(new FactoryData(listener));
				},
				null,
				data => {
					var listener = data.listener;
					var cacheResults = YouAPPiAdNet.createCacheResults(listener);
					var ad = new YouAPPiAdNet.InterstitialVideo(listener);
					var events = new SingleSubscriberAdEventListeners();
					listener.videoStart += () => events.shown.push(F.unit);
					listener.cardClick += () => events.clicked.push(F.unit);
					// The skip argument is ignored.
					listener.videoSkipped += _ => events.closed.push(F.unit);
					return YouAPPiAdNet.createYouAPPiInterstitialFns(ad, events, cacheResults);
				},
				null, null
			);

		/// <summary>
		/// Carries the listener from the setup callback to the ad-building callback.
		/// </summary>
		struct FactoryData {
			public readonly YouAPPiAdNet.InterstitialVideoListener listener;

			public FactoryData(YouAPPiAdNet.InterstitialVideoListener listener) {
				this.listener = listener;
			}
		}
	}
}
