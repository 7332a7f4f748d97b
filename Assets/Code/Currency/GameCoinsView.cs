/*
 * Shows the player's coin count and animates it toward new values. init wires the buy-coins click
 * stream and the plus icon, and seeds the displayed counter with the current coin value. On each
 * viewCoins value it starts a per-frame tween that lerps the displayed number from wherever it is
 * to the target over two seconds, while the text follows the displayed counter.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.binding.Unity;
using Coroutine = com.beltelor.LORVARELLib.Concurrent.Coroutine;
using F = com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Currency {
  public class GameCoinsView : MonoBehaviour {
    [SerializeField] private RectTransform icon;
    [SerializeField] private Text currencyText;
    [SerializeField] private UIClickForwarder buyCoins;
    [SerializeField] private GameObject plusIcon;

    public Vector3 iconPosition => icon.position;

    private readonly RxRef<int> currentCoinsDisplayed = new RxRef<int>(0);
    public IObservable<Unit> onBuyCoinsClicked { get; private set; }

    public GameCoinsView init(IRxVal<int> viewCoins, IRxVal<bool> showPlusIcon) {
      onBuyCoinsClicked = buyCoins.uiClick();

      showPlusIcon.subscribe(plusIcon.SetActive);
      
      // Seeding first means the bind's initial value matches what is shown, so that tween ends on
      // its first frame instead of counting up from zero.
      currentCoinsDisplayed.value = viewCoins.value;
      currentCoinsDisplayed.subscribe(val => currencyText.text = val.ToString());
      viewCoins.bind(targetAmount => tweenCoins(currentCoinsDisplayed, targetAmount, 2.seconds()));
      return this;
    }

    public static Coroutine tweenCoins(Ref<int> currentCoinsDisplayed, int targetAmount, Duration duration) {
      var coinAmountStart = currentCoinsDisplayed.value;
      var durationS = duration.seconds;
      var animationProgress = 0f;
      return ASync.EveryFrame(() => {
        // Mathf.Lerp clamps progress at 1, so the final frames land on the target and end the
        // loop. For 100 to 200 over 2 s, 0.5 s in gives progress 0.25 and shows 125.
        if(currentCoinsDisplayed.value == targetAmount) return false;
        animationProgress += Time.deltaTime / durationS;
        currentCoinsDisplayed.value = (int) Mathf.Lerp(coinAmountStart, targetAmount, animationProgress);
        return true;
      });
    }
  }
}
