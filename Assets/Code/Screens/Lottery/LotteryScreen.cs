/*
 * Runs a lottery of up to three boxes, each hiding a random locked car from the selected world.
 * Init clones one box per target and wires the click handlers once; play() resets the shared flags
 * and picks the cars, so it must run before each showing. The first box click pays with a free box
 * or coins, unlocks that car and starts openInWave, which reveals the remaining boxes one at a
 * time without unlocking them. When none are left, the great button appears. Pressing it, or back,
 * rewinds the box tweens and pushes a back event. randomCars[i] always belongs to boxes[i].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using UnityEngine;
using static UnityEngine.Mathf;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens.Lottery {
  public class LotteryScreen : ScreenBehaviour, IMB_Update {
    [SerializeField] LotteryBoxBinding prefab;
    [SerializeField] Transform[] targets;
    [SerializeField] UIClickForwarder greatButton;

    event Action onUpdate;

    /// <summary>
    /// Forwards Unity's per-frame Update to subscribers; Init subscribes its shine rotation here.
    /// </summary>
    public void Update() => onUpdate?.Invoke();

    public class Init : DefaultScreen, IUsableScreen {
      readonly LotteryScreen backing;
      readonly CoinsSettings.Lottery lotteryCfg;
      readonly IRxVal<WorldModel> selectedWorld;

      /// <summary>
      /// allBoxesOpened is set once every visible box has revealed its car. greatPressed guards
      /// against the great action running twice. backEventPushed marks that the screen has already
      /// asked to leave.
      /// </summary>
      bool allBoxesOpened, greatPressed, backEventPushed;
      public bool boxesOpened { get; private set; }

      readonly List<LotteryBoxBinding> boxes = new List<LotteryBoxBinding>();
      readonly List<CarsSkinModel> randomCars = new List<CarsSkinModel>();
      /// <summary>
      /// handleBack pushes to this subject so that back acts like a press of the great button.
      /// </summary>
      readonly Subject<Unit> backClickOnGreatShown = new Subject<Unit>();

      public Init(
        LotteryScreen backing, GameCoinsModel gameCoins, GameCoinsView gameCoinsView, CoinsSettings.Lottery lotteryCfg,
        GameFreeBoxesModel gameFreeBoxesModel, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream,
        IRxVal<WorldModel> selectedWorld
      ) : base(ScreensEnum.Lottery) {
        this.backing = backing;
        this.lotteryCfg = lotteryCfg;
        this.selectedWorld = selectedWorld;

        backing.onUpdate += onUpdate;

        for (int i = 0; i < backing.targets.Length; i++) {
          boxes.Add(backing.prefab.clone(parent: backing.targets[i]));
          var lotteryBoxBinding = boxes[i];

          // Copies the loop index so each closure keeps its own box number; a captured i would be
          // shared by all iterations.
          int carToUnlock = i;
          lotteryBoxBinding.gameObject.uiClick().subscribe(_ => {
              if (lotteryBoxBinding.opened) return;

              // Only the first opened box is paid for and unlocks its car; later boxes are only
              // revealed.
              if (!boxesOpened) {
                if (gameFreeBoxesModel.isFreeBoxAvailable) gameFreeBoxesModel.boxes--;
                else gameCoins.coins -= lotteryCfg.boxPrice;

                // Boxes without a car are deactivated in play(), so a clickable box always has an
                // entry in randomCars.
                randomCars[carToUnlock].unlockPermanently();
                gameCoinsView.gameObject.SetActive(true);
                openBox(lotteryBoxBinding, randomCars[carToUnlock], true);
                // Set before openBox's 0.25 s reveal runs, which drops the reveal if this flag is
                // false.
                boxesOpened = true;
                ASync.WithDelay(1.5f, openInWave);
              } else {
                // Clicks during the wave open the box early, without the flash-bang and without
                // unlocking.
                openBox(lotteryBoxBinding, randomCars[carToUnlock], false);
              }
            }
          );

          lotteryBoxBinding.carButton.gameObject.uiClick().subscribe(_ => {
              // The car button buys a revealed car for additionalCarPrice; cars that are already
              // unlocked ignore the click.
              if (randomCars[carToUnlock].isUnlocked.value) return;
              if (gameCoins.coins >= lotteryCfg.additionalCarPrice) {
                lotteryBoxBinding.openingFlashBang.gameObject.SetActive(true);
                lotteryBoxBinding.openingFlashBang.Play();
                gameCoins.coins -= lotteryCfg.additionalCarPrice;
                randomCars[carToUnlock].unlockPermanently();
              }
              else {
                eventStream.push(ScreenEventNeedMoreCoins.instance);
              }
            }
          );
        }

        //on open boxes for the first time goes to back event
        backing.greatButton.onClick.join(backClickOnGreatShown).subscribe(_ => {
          // Both a real click and the back subject reach this handler, so only the first one is
          // acted on.
          if (greatPressed) return;

          greatPressed = true;
          float tweenDuration = 0.25f;

          backing.greatButton.transform.DOScale(Vector3.zero, tweenDuration).OnComplete(() => {
              backing.greatButton.gameObject.SetActive(false);
              backing.greatButton.transform.localScale = Vector3.one;
              // The fold starts at 1f, so the wait is at least one second: durations 0.5 and 0.8
              // give 1, while 1.2 and 0.7 give 1.2.
              float maxBoxTweenDuration = boxes.Select(box => box.boxDoTween.duration).Aggregate(1f, Max);

              foreach (var box in boxes)
                box.boxDoTween.DOPlayBackwards();

              ASync.WithDelay(maxBoxTweenDuration, () => {
                backEventPushed = true;
                // The event carries a predicate that rejects any target whose tags contain
                // MainMenu.
                eventStream.push(new ScreenEventBackClicked(tags => !tags.Contains(ScreenTag.MainMenu)));
              });
            }
          );
        });
      }

      void onUpdate() {
        foreach (var b in boxes) {
          // Turns each shine 15 degrees per second around Z.
          b.spinningShine.Rotate(new Vector3(0, 0, 1), Time.deltaTime * 15f);
        }
      }

      /// <summary>
      /// Before any box is opened, or once the back event is pushed, back behaves as default. While
      /// boxes are opening, back is swallowed. After all are opened, it triggers the great action
      /// once.
      /// </summary>
      public override bool handleBack() {
        if (backEventPushed || !boxesOpened)
          return base.handleBack();
        if (allBoxesOpened && !greatPressed)
          backClickOnGreatShown.push(F.unit);
        return true;
      }

      public override bool backButtonEnabled(GameFlavor flavor) => false;
      public override GameObject gameObject => backing.gameObject;

      public void play() {
        allBoxesOpened = false;
        boxesOpened = false;
        greatPressed = false;
        backEventPushed = false;
        backing.greatButton.gameObject.SetActive(boxesOpened);
        // Only still-locked cars are candidates, so the lottery never offers an owned car.
        var allCars = selectedWorld.value.carsSkinModels.Where(car => !car.isUnlocked.value).ToList();

        randomCars.Clear();
        // With two locked cars, boxes 0 and 1 are prepared and box 2 is hidden; with none, all
        // three are hidden. Three boxes are expected here.
        int carsToSelect = Min(allCars.Count, 3);

        //create random collection of not unlocked cars from selected world without any repeat
        for (int i = 0; i < carsToSelect; i++) {
          // The picked car is removed from the pool, so no car is drawn twice.
          CarsSkinModel car = allCars[Random.Range(0, allCars.Count)];
          randomCars.Add(car);
          allCars.Remove(car);
        }

        for (int i = 0; i < carsToSelect; i++) {
          prepareBox(boxes[i]);
        }

        for (int i = carsToSelect; i < 3; i++) {
          boxes[i].gameObject.SetActive(false);
        }
      }

      /// <summary>
      /// Resets a box to its closed look and replays its intro tween. The shake starts after a
      /// random 0.25–2 s delay, so the boxes begin shaking at different times.
      /// </summary>
      static void prepareBox(LotteryBoxBinding lotteryBoxBinding) {
        lotteryBoxBinding.opened = false;
        lotteryBoxBinding.gameObject.SetActive(true);
        lotteryBoxBinding.openingFlash.gameObject.SetActive(false);
        lotteryBoxBinding.openingFlashBang.gameObject.SetActive(false);
        lotteryBoxBinding.carButton.showCarSprite.value = false;
        lotteryBoxBinding.carButton.gameObject.SetActive(false);
        lotteryBoxBinding.box.SetActive(true);
        lotteryBoxBinding.glitter.Play();
        lotteryBoxBinding.boxDoTween.gameObject.transform.localScale = Vector3.one;

        lotteryBoxBinding.boxDoTween.CreateTween();
        lotteryBoxBinding.boxDoTween.DORestart(false);

        ASync.WithDelay(Random.Range(0.25f, 2f), () => {
          lotteryBoxBinding.boxShake.CreateTween();
          lotteryBoxBinding.boxShake.DORestart(false);
        });
      }

      /// <summary>
      /// Marks the box opened at once so further clicks are ignored, and plays the flash. After
      /// 0.25 s it swaps the box for the car button and sets allBoxesOpened if no visible closed
      /// box remains.
      /// </summary>
      void openBox(LotteryBoxBinding subLotteryBoxBinding, CarsSkinModel carToshow, bool fireworks) {
        subLotteryBoxBinding.opened = true;

        if (fireworks) {
          subLotteryBoxBinding.openingFlashBang.gameObject.SetActive(true);
          subLotteryBoxBinding.openingFlashBang.Play();
        }

        subLotteryBoxBinding.openingFlash.gameObject.SetActive(true);
        subLotteryBoxBinding.openingFlash.Play();

        ASync.WithDelay(0.25f, () => {
            // If play() has reset the screen in the meantime, the stale reveal is skipped.
            if (!boxesOpened) return;

            subLotteryBoxBinding.box.SetActive(false);
            subLotteryBoxBinding.carButton.setModel(carToshow, lotteryCfg.additionalCarPrice);
            subLotteryBoxBinding.carButton.showCarSprite.value = true;
            subLotteryBoxBinding.carButton.gameObject.SetActive(true);

            if (!getClosedBox.isSome)
              allBoxesOpened = true;
          }
        );
      }

      /// <summary>
      /// Hidden boxes are excluded, so the wave ends when every visible box is open.
      /// </summary>
      Option<LotteryBoxBinding> getClosedBox => boxes.find(box => !box.opened && box.gameObject.activeSelf);

      /// <summary>
      /// Opens the first closed box and calls itself again 1.5 s later. When none is left, it shows
      /// the great button, scaling it in from zero over 0.25 s. The foreach over the Option runs at
      /// most once.
      /// </summary>
      void openInWave() {
        if (!boxesOpened) return;
        var closedBox = getClosedBox;

        foreach (var box in closedBox) {
          var boxIndex = boxes.IndexOf(box);
          if (boxIndex < 0 || boxIndex >= randomCars.Count) {
            Log.error(
              $"{nameof(LotteryScreen)} bad index: [{boxIndex}], {nameof(randomCars)}.Count == [{randomCars.Count}]"
            );
            return;
          }
          openBox(box, randomCars[boxIndex], false);
          ASync.WithDelay(1.5f, openInWave);
          return;
        }

        // boxesOpened is true here because of the guard above, so this shows the button.
        backing.greatButton.gameObject.SetActive(boxesOpened);
        backing.greatButton.transform.localScale = Vector3.one;
        backing.greatButton.transform.DOScale(Vector3.zero, 0.25f).From();
      }
    }
  }
}
