/*
 * Drives a pop-up that offers a surprise box for coins, plus two static helpers that ask or tell
 * the player they lack coins. Each helper pairs a Future with its Promise and gives the dialog
 * buttons callbacks that complete it, so callers just wait for the bool. Init wires the pop-up's
 * buttons to the shared screen event stream. The buy button pushes a buy event. The close button
 * runs the hide animation, which pushes a back event once it ends. isActive only turns true after
 * showAnimated's opening tween completes, because it follows a child that the tween's completion
 * switches on.
 */
using System.Collections.Immutable;
using Assets.Code.Currency;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using TypeSafe;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;
using static Assets.Code.Screens.Dialog.ModalDialog;

namespace Assets.Code.Screens.Coins {
  public class BuyBoxScreen : ScreenBehaviour {
    [SerializeField] BuySupriseBoxBinding buySupriseBoxBinding;

    BuyBoxScreen() { }

    /// <summary>
    /// Resolves true for Yes and false for No. noAction is also passed as the close action, so a
    /// back press resolves the future with false too.
    /// </summary>
    public static Future<bool> notEnoughCoinsDialog(
      DialogFactory dialogFactory
    ) {
      Promise<bool> promise;
      var future = Future<bool>.async(out promise);
      var yes = new ButtonData(new ButtonCommonData("Yes", ButtonColor.GREEN),
        new BA_Code(() => promise.complete(true)));

      var noAction = new BA_Code(() => promise.complete(false));
      var no = new ButtonData(new ButtonCommonData("No", ButtonColor.ORANGE), noAction);
      var buttons = new These<ButtonData, ButtonData>(yes, no);
      run("Not enough coins.\nDo you want to buy more?", buttons, dialogFactory.pool, noAction);
      return future;
    }

    /// <summary>
    /// The Close button and a back press both complete with true, so this future only reports that
    /// the notice was dismissed.
    /// </summary>
    public static Future<bool> notEnoughCoinsInfo(
      DialogFactory dialogFactory
    ) {
      Promise<bool> promise;
      var future = Future<bool>.async(out promise);
      var ok = new BA_Code(() => promise.complete(true));

      var close = new ButtonData(new ButtonCommonData("Close", ButtonColor.GREEN), ok);

      run("Not enough coins.",
        thiz<ButtonData, ButtonData>(close),
        dialogFactory.pool, ok);
      
      return future;
    }
    
    /// <summary>
    /// Screen wrapper around the serialized binding. Its constructor hides the pop-up and records
    /// the box's resting localPosition, so it has to run before any show animation moves the box.
    /// </summary>
    public class Init : DefaultScreen, IUsableScreen{
      readonly BuyBoxScreen backing;
      readonly int lotteryBoxPrice;
      readonly Vector3 stopAnimationPosition;
      readonly IObserver<ScreenEvent> eventStream;

      public Init(
        BuyBoxScreen backing,
        int lotteryBoxPrice,
        IObserver<ScreenEvent> eventStream
      ) : base(ScreensEnum.BuyBox, null) {
        this.backing = backing;
        this.lotteryBoxPrice = lotteryBoxPrice;
        this.eventStream = eventStream;

        buyBoxButton.onClick.subscribe(_ => eventStream.push(ScreenEventBuyBoxClicked.instance));

        backing.buySupriseBoxBinding.boxPriceText.text = lotteryBoxPrice.ToString();

        backing.buySupriseBoxBinding.gameObject.SetActive(false);
        backing.buySupriseBoxBinding.delayStuff.SetActive(false);

        stopAnimationPosition = backing.buySupriseBoxBinding.boxGameObject.transform.localPosition;

        backing.buySupriseBoxBinding.closeButton.onClick.subscribe(_ => hideAnimated());
      }

      /// <summary>
      /// True only from the end of the opening tween until the hide, since delayStuff is switched
      /// on in showAnimated's OnComplete and switched off again on hide.
      /// </summary>
      public bool isActive => backing.buySupriseBoxBinding.delayStuff.activeSelf;

      public override GameObject gameObject => backing.gameObject;
      public override ImmutableList<ScreenTag> tags { get; } = ImmutableList.Create(ScreenTag.CLOSED_FAMILY);

      public UIClickForwarder buyBoxButton => backing.buySupriseBoxBinding.buyBoxButton;

      /// <summary>
      /// Puts the box back at its recorded rest position and full scale first. The From() tweens
      /// then play from the given start position and 0.11 scale back to that rest over one second.
      /// For example, with rest at (0,0,0), the box starts at the parameter's localPosition and
      /// grows from 0.11 to 1 while moving home.
      /// </summary>
      public void showAnimated(Transform startAnimationPositionParam, bool isNextBoxFree) {
        backing.buySupriseBoxBinding.gameObject.SetActive(true);

        backing.buySupriseBoxBinding.boxPriceText.text = 
          isNextBoxFree ? "Free!" : lotteryBoxPrice.ToString();
        backing.buySupriseBoxBinding.delayStuff.gameObject.SetActive(false);

        var boxGameObjectTransform = backing.buySupriseBoxBinding.boxGameObject.transform;
        boxGameObjectTransform.localPosition = stopAnimationPosition;
        boxGameObjectTransform.localScale = Vector3.one;

        boxGameObjectTransform.DOLocalMove(startAnimationPositionParam.localPosition, 1f).From();
        boxGameObjectTransform.DOScale(Vector3.one * 0.11f, 1f).From().OnComplete(
          () => { backing.buySupriseBoxBinding.delayStuff.gameObject.SetActive(true); }
        );
      }

      /// <summary>
      /// Shrinks the whole pop-up to zero in 0.25 s, then deactivates it and restores scale one so
      /// the next showAnimated does not open at zero size. The back event uses default_, whose
      /// predicate accepts any screen.
      /// </summary>
      public void hideAnimated() {
        backing.buySupriseBoxBinding.transform.DOScale(Vector3.zero, 0.25f).OnComplete(() => {
          backing.buySupriseBoxBinding.gameObject.SetActive(false);
          backing.buySupriseBoxBinding.delayStuff.gameObject.SetActive(false);
          backing.buySupriseBoxBinding.transform.localScale = Vector3.one;
          eventStream.push(ScreenEventBackClicked.default_);
        });
      }
    }
  }
}
