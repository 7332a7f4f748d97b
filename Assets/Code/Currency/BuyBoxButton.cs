/*
 * Drives the buy-box button's look from the coin count and the free-box count. Init zips the two
 * reactive values, and on each callback shows glitter, the colored box and a restarted shake when
 * a box can be had, or the gray box with the shake paused otherwise. Callers work through Init's
 * transform, click stream and setActive rather than the component itself.
 */
using DG.Tweening;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  public class BuyBoxButton : MonoBehaviour {
    [SerializeField] private DOTweenAnimation shakeAnimation;
    [SerializeField] private ParticleSystem glitter;
    [SerializeField] private GameObject colorBox;
    [SerializeField] private GameObject grayBox;

    [SerializeField] private Text freeText;

    private BuyBoxButton() {}

    public class Init {
      private readonly BuyBoxButton backing;

      public Init(
        BuyBoxButton backing, IRxVal<int> coins, int lotteryBoxPrice, IRxVal<int> freeBoxes
      ) {
        this.backing = backing;

        transform = backing.transform;
        uiClick = backing.gameObject.uiClick();

        // The subscription is tied to the button's GameObject lifetime.
        coins.zip(freeBoxes).subscribeWhileAlive(backing.gameObject, amounts => {
          var isFree = amounts._2 > 0;
          // A free box counts as affordable whatever the coin count. With price 100 and 40 coins,
          // one free box gives true and zero free boxes give false.
          var isEnoughToBuy = isFree || amounts._1 >= lotteryBoxPrice;
          backing.glitter.gameObject.SetActive(isEnoughToBuy);
          backing.colorBox.SetActive(isEnoughToBuy);
          backing.grayBox.SetActive(!isEnoughToBuy);
          // The free label depends only on free boxes, not on coins.
          backing.freeText.gameObject.SetActive(isFree);
          if (isEnoughToBuy) backing.shakeAnimation.DORestart();
          else backing.shakeAnimation.DOPause();
        });
      }

      public void setActive(bool active) => backing.gameObject.SetActive(active);

      public readonly Transform transform;
      public readonly IObservable<Unit> uiClick;
    }
  }
}
