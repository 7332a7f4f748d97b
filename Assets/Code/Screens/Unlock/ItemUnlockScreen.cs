/*
 * Holds the widgets of an unlock screen, while the nested Init wraps them as a screen. Init hides
 * both buy buttons and blanks their prices when constructed; a button reappears only once its
 * store price arrives through setPrice. Each price slot keeps its own subscription, so a newer
 * price request replaces an older one.
 */
using JetBrains.Annotations;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Screens.enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public abstract class ItemUnlockScreen: ScreenBehaviour {
    [SerializeField] protected UIClickForwarder _buyOneItem;
    [SerializeField] protected UIClickForwarder _buyAllContent;
    [SerializeField] protected Text oneItemPrice, allContentPrice;

    [SerializeField] private GameObject[] noAdsObjectsToEnable;
    [SerializeField] private GameObject[] noAdsObjectsToDisable;

    /// <summary>
    /// Screen wrapper around an ItemUnlockScreen; all widget access goes through backing, including
    /// the gameObject override.
    /// </summary>
    public abstract class Init: DefaultScreen, IHasBuyWholeGameButton {
      private readonly ItemUnlockScreen backing;
      public UIClickForwarder buyOneItem { get { return backing._buyOneItem; } }
      public UIClickForwarder buyAllContent { get { return backing._buyAllContent; } }

      public bool buyAllContentHasPrice { get { return true; } }

      Option<ISubscription> oneItemPriceSubscription = F.none<ISubscription>();
      Option<ISubscription> allContentPriceSubscription = F.none<ISubscription>();

      protected Init(ItemUnlockScreen backing, ScreensEnum screenType, string nameSuffix = null) : base(screenType, nameSuffix) {
        this.backing = backing;
        backing._buyOneItem.gameObject.SetActive(false);
        backing._buyAllContent.gameObject.SetActive(false);
        backing.oneItemPrice.text = backing.allContentPrice.text = "";
      }

      public override GameObject gameObject { get { return backing.gameObject; } }

      /// <summary>
      /// True once either buy button is showing, which in this class happens only when its price
      /// has arrived.
      /// </summary>
      public virtual bool hasActiveButtons {
        get { return backing._buyOneItem.gameObject.activeSelf || backing._buyAllContent.gameObject.activeSelf; }
      }
      public void setItemPrice(IAPState purchase) => setPrice(purchase, backing._buyOneItem, backing.oneItemPrice, ref oneItemPriceSubscription);
      public void setAllContentPrice(IAPState purchase) => setPrice(purchase, backing._buyAllContent, backing.allContentPrice, ref allContentPriceSubscription);

      /// <summary>
      /// Cancels any pending price subscription first, so if the price is requested again before
      /// the store answers, only the latest request can show the button and set the text. The field
      /// is passed by ref so the new subscription replaces the old one in place.
      /// </summary>
      public static void setPrice(IAPState iapState, Component button, Text text, ref Option<ISubscription> subscriptionOpt) {
        foreach (var subscription in subscriptionOpt) subscription.unsubscribe();

        subscriptionOpt = F.some(
          iapState.storePrice.onCompleteCancellable(price => {
            button.gameObject.SetActive(true);
            text.text = price.price;
          })
        );
      }

      /// <summary>
      /// Toggles the two configured object lists into their no-ads state.
      /// </summary>
      public void disableNoAds() {
        foreach (var go in backing.noAdsObjectsToEnable) go.SetActive(true);
        foreach (var go in backing.noAdsObjectsToDisable) go.SetActive(false);
      }
    }
  }
}
