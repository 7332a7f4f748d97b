/*
 * Immutable configuration value types covering the car-select carousel, fuel, the rate-us delay,
 * when library config and ads initialise, banners and offerwalls. Each struct holds readonly
 * fields set by its constructor and prints them in ToString. Only AdvancedSettings carries a
 * parser here. ShowOfferwallScreenOpts and BanModeExts together decide, per offerwall, whether it
 * may be shown. They check its ad network against a ban table and whether its functions are
 * game-handled or SDK-handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Configuration;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using AnyExts = com.beltelor.LORVARELLib.Extensions.AnyExts;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Assets.Code.Configuration {
    /// <summary>
    /// Carousel layout: item scale for the selected page, its neighbours and all others, plus
    /// spacing between pages. The constructor's parameter order differs from the field order, so
    /// positional callers must follow the constructor.
    /// </summary>
    public struct CarSelectCfg {
        /// <summary>
        /// Unsigned, so a page can never be configured with a negative item count.
        /// </summary>
        public readonly uint itemsPerPage;
        public readonly int spaceBetweenSelectedAndAdjacentPages;
        public readonly int spaceBetweenOtherPages;
        public readonly float selectedPageItemsScale;
        public readonly float adjacentToSelectedPageItemsScale;
        public readonly float otherPagesItemsScale;
        public readonly bool wrapCarouselAround;
        public readonly NewCarUnlockingModelCfg newCarUnlockingModel;

        public CarSelectCfg(
            bool wrapCarouselAround,
            float selectedPageItemsScale,
            float adjacentToSelectedPageItemsScale,
            float otherPagesItemsScale,
            int spaceBetweenSelectedAndAdjacentPages,
            int spaceBetweenOtherPages,
            uint itemsPerPage,
            NewCarUnlockingModelCfg newCarUnlockingModel
        ) {
            this.wrapCarouselAround = wrapCarouselAround;
            this.adjacentToSelectedPageItemsScale = adjacentToSelectedPageItemsScale;
            this.selectedPageItemsScale = selectedPageItemsScale;
            this.spaceBetweenSelectedAndAdjacentPages = spaceBetweenSelectedAndAdjacentPages;
            this.itemsPerPage = itemsPerPage;
            this.spaceBetweenOtherPages = spaceBetweenOtherPages;
            this.otherPagesItemsScale = otherPagesItemsScale;
            this.newCarUnlockingModel = newCarUnlockingModel;
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(itemsPerPage)}: {itemsPerPage}, {nameof(spaceBetweenSelectedAndAdjacentPages)}: {spaceBetweenSelectedAndAdjacentPages}, " +
            $"{nameof(spaceBetweenOtherPages)}: {spaceBetweenOtherPages}, {nameof(selectedPageItemsScale)}: {selectedPageItemsScale}, " +
            $"{nameof(adjacentToSelectedPageItemsScale)}: {adjacentToSelectedPageItemsScale}, {nameof(otherPagesItemsScale)}: {otherPagesItemsScale}, " +
            $"{nameof(wrapCarouselAround)}: {wrapCarouselAround}, {nameof(newCarUnlockingModel)}: {newCarUnlockingModel}, ]";
    }

    public struct AdvancedSettings {
        public readonly int maxFuel;
        /// <summary>
        /// Time unit carried by Duration; the parser builds it from whole seconds.
        /// </summary>
        public readonly Duration fuelWait;
        public readonly bool freeRefills;

        public AdvancedSettings(int maxFuel, Duration fuelWait, bool freeRefills) {
            this.maxFuel = maxFuel;
            this.fuelWait = fuelWait;
            this.freeRefills = freeRefills;
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(maxFuel)}: {maxFuel}, {nameof(fuelWait)}: {fuelWait}, {nameof(freeRefills)}: {freeRefills}, ]";

        /// <summary>
        /// Reads the keys "max-fuel", "fuel-wait-seconds" and "free-refills". The wait is converted
        /// from an integer second count to a Duration. The getters run inside flatMapTry on the
        /// parsed config.
        /// </summary>
        public static readonly Config.Parser<AdvancedSettings> parser =
            Config.configParser.flatMapTry((_, cfg) => new AdvancedSettings(
                cfg.getInt("max-fuel"),
                Duration.fromSeconds(cfg.getInt("fuel-wait-seconds")),
                cfg.getBool("free-refills")
            ));
    }

    public struct RateUsData {
        public readonly Duration delayTime;

        public RateUsData(Duration delayTime) {
            this.delayTime = delayTime;
        }

        public override string ToString() {
            return $"RateUs[{nameof(delayTime)}: {delayTime}, ]";
        }
    }

    public struct InitGameSettings {
        /// <summary>
        /// Both counters are level-load ordinals: the library's config and its ads are initialised
        /// at the Nth level load.
        /// </summary>
        public readonly uint initLORVARELConfigAtNthLevelLoad;
        public readonly uint initLORVARELAdsAtNthLevelLoad;

        public InitGameSettings(uint initLorvarelConfigAtNthLevelLoad, uint initLorvarelAdsAtNthLevelLoad) {
            initLORVARELConfigAtNthLevelLoad = initLorvarelConfigAtNthLevelLoad;
            initLORVARELAdsAtNthLevelLoad = initLorvarelAdsAtNthLevelLoad;
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(initLORVARELConfigAtNthLevelLoad)}: {initLORVARELConfigAtNthLevelLoad}, " +
                $"{nameof(initLORVARELAdsAtNthLevelLoad)}: {initLORVARELAdsAtNthLevelLoad}]";
    }

    public struct ShowOfferwallScreenOpts : IEquatable<ShowOfferwallScreenOpts> {
        /// <summary>
        /// GameHandled bans only offerwalls whose functions are the left (game-handled) side.
        /// SDKHandled bans only the right (SDK-handled) side. Both bans either kind.
        /// </summary>
        public enum BanMode {
            GameHandled, SDKHandled, Both
        }

        /// <summary>
        /// Networks absent from the table are not banned.
        /// </summary>
        public readonly Dictionary<AdNetwork, BanMode> bannedAdNetworks;

        public ShowOfferwallScreenOpts(Dictionary<AdNetwork, BanMode> bannedAdNetworks) {
            this.bannedAdNetworks = bannedAdNetworks;
        }

        public bool Equals(ShowOfferwallScreenOpts other) {
            // Same size and no pair of this table missing from the other means both hold the same
            // key/value pairs in any order. {A: Both} and {A: GameHandled} have equal counts, but
            // the pair differs, so they are unequal.
            return bannedAdNetworks.Count == other.bannedAdNetworks.Count && !bannedAdNetworks.Except(other.bannedAdNetworks).Any();
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is ShowOfferwallScreenOpts && Equals((ShowOfferwallScreenOpts) obj);
        }

        public override int GetHashCode() {
            // XOR of pair hashes does not depend on enumeration order, matching the
            // order-independent Equals. A null table hashes to 0.
            return (bannedAdNetworks != null ? bannedAdNetworks.Aggregate(0, (h, kv) => h ^ kv.GetHashCode()) : 0) * 397;
        }

        public static bool operator ==(ShowOfferwallScreenOpts left, ShowOfferwallScreenOpts right) {
            return left.Equals(right);
        }

        public static bool operator !=(ShowOfferwallScreenOpts left, ShowOfferwallScreenOpts right) {
            return !left.Equals(right);
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(bannedAdNetworks)}: {bannedAdNetworks.mkStringEnum()}]";

        /// <summary>
        /// Example: a network banned as GameHandled whose offerwall uses SDK-handled functions
        /// (right side) does not match the ban, so it is shown.
        /// </summary>
        public bool shouldShowOfferwall(LorvarelOfferwall ow) {
            var banMode = bannedAdNetworks.get(ow.network);
            return banMode.isNone || !banMode.get.matches(ow.fns);
        }
    }

    public static class BanModeExts {
        /// <summary>
        /// The &amp;&amp; terms bind tighter than ||, so each mode is checked against its own side
        /// of the Either.
        /// </summary>
        public static bool matches(this ShowOfferwallScreenOpts.BanMode mode, Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> e) =>
            mode == ShowOfferwallScreenOpts.BanMode.Both ||
            mode == ShowOfferwallScreenOpts.BanMode.GameHandled && e.isLeft ||
            mode == ShowOfferwallScreenOpts.BanMode.SDKHandled && e.isRight;
    }

    public struct GeneralGameSettings {
        public readonly bool alwaysRefreshBanner;
        /// <summary>
        /// Screens on which a banner is shown.
        /// </summary>
        public readonly ImmutableArray<Screens.enums.ScreensEnum> showBannerScreens;
        /// <summary>
        /// Per screen, the offerwall ban rules applied by shouldShowOfferwall.
        /// </summary>
        public readonly Dictionary<Screens.enums.ScreensEnum, ShowOfferwallScreenOpts> showOfferwallScreens;
        public readonly bool startScreenMoreGamesEnabled;
        public readonly bool startScreenRateUsEnabled;

        public GeneralGameSettings(
            bool alwaysRefreshBanner,
            ImmutableArray<Screens.enums.ScreensEnum> showBannerScreens,
            Dictionary<Screens.enums.ScreensEnum, ShowOfferwallScreenOpts> showOfferwallScreens,
            bool startScreenMoreGamesEnabled,
            bool startScreenRateUsEnabled
        ) {
            this.alwaysRefreshBanner = alwaysRefreshBanner;
            this.showBannerScreens = showBannerScreens;
            this.showOfferwallScreens = showOfferwallScreens;
            this.startScreenMoreGamesEnabled = startScreenMoreGamesEnabled;
            this.startScreenRateUsEnabled = startScreenRateUsEnabled;
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(alwaysRefreshBanner)}: {alwaysRefreshBanner}, " +
                $"{nameof(showBannerScreens)}: {showBannerScreens.mkStringEnum()}, " +
                $"{nameof(showOfferwallScreens)}: {showOfferwallScreens.mkStringEnum()}, " +
                $"{nameof(startScreenMoreGamesEnabled)}: {startScreenMoreGamesEnabled}, " +
                $"{nameof(startScreenRateUsEnabled)}: {startScreenRateUsEnabled}]";
    }

    public struct GeneralGameSettingsKids {
        /// <summary>
        /// Stored as a plain float; its unit is not fixed by this struct.
        /// </summary>
        public readonly float worldUnlockDuration;
        public readonly bool dayUnlocks;

        public GeneralGameSettingsKids(float worldUnlockDuration, bool dayUnlocks) {
            this.worldUnlockDuration = worldUnlockDuration;
            this.dayUnlocks = dayUnlocks;
        }

        public override string ToString() =>
            $"{GetType().Name}[{nameof(worldUnlockDuration)}: {worldUnlockDuration}, {nameof(dayUnlocks)}: {dayUnlocks}, ]";
    }
}
