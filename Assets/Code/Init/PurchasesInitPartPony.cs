/*
 * Sets up the pony game's purchase hooks on top of the shared purchase init. Watching a rewarded
 * video for a world reports it, unlocks the selected world for a fixed time and returns to world
 * select. Coin buying is hidden, and once billing is supported, both the pony screen's buy-all
 * button and clicks on its locked items lead to the same buy-all flow.
 */
using System.Collections.Immutable;
using Assets.Code.Models;
using Assets.Code.Screens.Forwarded;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Init {
  public class PurchasesInitPartPony : PurchasesInitPart {
    readonly ScreensInitPartPony screensInitPart;

    public PurchasesInitPartPony(
      PurchasesInitPartArgs baseArgs,
      ScreensInitPartPony screensInitPart
    ) : base(baseArgs) { this.screensInitPart = screensInitPart; }

    public override void init() {
      base.init();

      screens.worldUnlock.watchedIncentivized.subscribe(_ => {
        analytics.report(new AE_RVWatchedForWorld(selectedWorld.value.name));
        // A fixed value is used here instead of a configuration value.
        selectedWorld.value.unlockTimed(10 * 60);
        sc.backTo(screens.worldSelect);
      });
      // This game has no coin purchase for worlds, so the button stays hidden.
      screens.worldUnlock.buyWithCoins.gameObject.SetActive(false);
    }

    protected override void onBillingSupported(
      ITLPSupportedIAB iab, ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels,
      UIClickForwarder noAds
    ) {
      base.onBillingSupported(iab, cModels, wModels, noAds);

      var ponyScreen = screensInitPart.ponyScreen;
      ponyScreen.buyAll.onClick.subscribe(_ => buyAllClicked(iab, false));
      ponyScreen.onLockedItemClick.subscribe(_ => {
        // Locked item clicks are reported as a button click before the buy-all flow starts.
        analytics.report(new AE_UIButtonClick("Pony Locked Item"));
        buyAllClicked(iab, false);
      });
    }
  }
}
