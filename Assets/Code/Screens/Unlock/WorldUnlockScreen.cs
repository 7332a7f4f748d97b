/*
 * Unlock screen for a world, adding a coin purchase option next to the item, all-content and ad
 * buttons.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Models;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.AdNetworks;
using Assets.Code.Screens.enums;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public class WorldUnlockScreen : ItemUnlockScreenWithAds {
    [SerializeField]
    UIClickForwarder _buyWithCoins;
    [SerializeField]
    Text _coinPrice;

    public class Init : ItemUnlockScreenWithAds.Init {
      readonly WorldUnlockScreen backing;
      readonly IRxVal<WorldModel> selectedWorld;

      public Init(WorldUnlockScreen backing, Future<LORVARELAds> adsF, LORVARELAnalytics analytics, IRxVal<WorldModel> selectedWorld) : base(backing, adsF, analytics, ScreensEnum.WorldUnlock) {
        this.backing = backing;
        this.selectedWorld = selectedWorld;
      }

      public UIClickForwarder buyWithCoins { get { return backing._buyWithCoins; } }
      public Text coinPrice { get { return backing._coinPrice; } }

      /// <summary>
      /// The coin button also counts, so the screen has active buttons when any of the four is
      /// showing.
      /// </summary>
      public override bool hasActiveButtons =>
        base.hasActiveButtons
        || backing._buyWithCoins.gameObject.activeSelf;

      public override void onBecomeActive() {
        base.onBecomeActive();
        // The price is fetched for whichever world is selected at each activation; setPrice drops
        // any earlier pending request, so a late answer for a previously selected world does not
        // overwrite it.
        setItemPrice(selectedWorld.value.purchaseInfo);
      }

      public override GameObject gameObject { get { return backing.gameObject; } }
    }
  }
}
