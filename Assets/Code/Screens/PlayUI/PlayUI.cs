/*
 * Runs the in-game HUD's pause flow and trick feedback. Init keeps the pause state as a reactive
 * value. The pause button, the pause panel's buttons and handleBack all write that value. Each
 * change switches a zero time-scale multiplier and the pause panel on or off together. For a car
 * with wheels, Init also plays flip and wheelie animations and sounds. PlayUIButton merges touch
 * zones and controller actions into one press state with onDown and onUp streams.
 */
using System;
using Assets.Code.Screens.Bindings;
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.unity_serialization;
using InControl;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class PlayUI : MonoBehaviour, IMB_OnDestroy {
    public enum PauseState : byte { PLAYING, PAUSED }

    [SerializeField, NotNull] UIClickForwarder pauseButton;
    [SerializeField] TricksBindingOption tricks;

    event Action onDestroy;
    public void OnDestroy() => onDestroy?.Invoke();

    public class Init {
      readonly PlayUI backing;
      readonly IRxRef<PauseState> _pauseState = RxRef.a(PauseState.PLAYING);
      public IRxVal<PauseState> pauseState => _pauseState;
      protected PlayScreen.CarInput _carInput = new PlayScreen.CarInput(BaseCar.DriveMode.Nothing, 0);
      public virtual PlayScreen.CarInput carInput => _carInput;

      public Init(PlayUI backing, StandardPlayUI.StandardPlayUIConstructorParams parameters) : this(
        backing, parameters.car, parameters.graphicStyleOpt, parameters.pausePanel, parameters.actionsEnabled
      ) { }

      public Init(
        PlayUI backing, BaseCar car, UnityOptionGraphicStyle graphicStyleOpt, PausePanelBinding pausePanel,
        IRxRef<bool> actionsEnabled
      ) {
        this.backing = backing;
        // Multiplier of 0, created inactive; the subscription below makes it active only while the
        // state is PAUSED.
        var stopTime = TimeScaleMultiplier.a(0, active: false);
        // Switched off on destroy, so a pause in progress does not leave the multiplier on after
        // the UI is gone.
        backing.onDestroy += () => stopTime.active = false;
        _pauseState.subscribeWhileAlive(backing.gameObject, state => {
          stopTime.active = state == PauseState.PAUSED;
          pausePanel.gameObject.SetActive(state == PauseState.PAUSED);
        });
        backing.pauseButton.onClick.subscribeWhileAlive(backing.gameObject, _ => _pauseState.value = PauseState.PAUSED);
        // If the panel has a close button, either it or resume sets PLAYING; otherwise resume
        // alone does.
        pausePanel.close.value.fold(pausePanel.resume.onClick, close => close.onClick.join(pausePanel.resume.onClick))
          .subscribeWhileAlive(backing.gameObject, _ => _pauseState.value = PauseState.PLAYING);

        foreach (var tricks in backing.tricks.value) {
          // Any other car type gives null here, which hides the tricks container and skips the
          // rest.
          var carWithWheels = car as BaseCarWithWheels;
          tricks.container.SetActive(carWithWheels);
          if (!carWithWheels) continue;
          foreach (var style in graphicStyleOpt.value) {
            style.applyStyle(tricks.backFlipAnim.textGraphic);
            style.applyStyle(tricks.frontFlipAnim.textGraphic);
          }
          // flip._1 true picks the back-flip animation and sound, false picks the front-flip ones.
          carWithWheels.flipPerformed.subscribeWhileAlive(backing.gameObject, flip => {
            (flip._1 ? tricks.backFlipAnim : tricks.frontFlipAnim).runAnimations();
            (flip._1 ? tricks.backFlipSound : tricks.frontFlipSound).playIfSet();
          });
          carWithWheels.wheelieState.subscribeWhileAlive(backing.gameObject, state => {
            // NONE is skipped, so each change to any other wheelie state restarts the wheelie
            // tween from its start.
            if (state == BaseCar.WheelieState.NONE) return;
            tricks.wheelieAnim.DORestart();
            tricks.wheelieSound.playIfSet();
          });
        }
      }

      /// <summary>
      /// The time is not used; hiding the pause button means the level can no longer be paused from
      /// it.
      /// </summary>
      public void completedLevel(float time) => backing.pauseButton.gameObject.SetActive(false);

      public bool handleBack() {
        // Toggles between PLAYING and PAUSED and always returns true.
        _pauseState.value = _pauseState.value == PauseState.PLAYING ? PauseState.PAUSED : PauseState.PLAYING;
        return true;
      }
    }

    public class PlayUIButton {
      public PlayerAction[] actions;
      readonly Func<bool> active;
      readonly Subject<Unit> _onDown = new Subject<Unit>(), _onUp = new Subject<Unit>();
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onDown => _onDown;
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onUp => _onUp;
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onClick => _onUp;
      bool pressed;

      public PlayUIButton(
        MonoBehaviour owner, GameObject[] zones, PlayerAction[] actions,
        GameObject actionButton = null, Func<bool> disabledChecker = null
      ) {
        this.actions = actions;
        // With no checker the button is always enabled; the check guards presses only, so an
        // accepted press can always be released.
        active = disabledChecker ?? (() => true);
        foreach (var zone in zones) {
          var forwarder = zone.EnsureComponent<UIDownUpForwarder>();
          forwarder.onDown.subscribeWhileAlive(owner.gameObject, _ => down());
          forwarder.onUp.subscribeWhileAlive(owner.gameObject, _ => up());
        }
        Observable.everyFrame.subscribeWhileAlive(owner.gameObject, _ => {
          foreach (var action in this.actions) {
            if (action.WasPressed) down();
            if (action.WasReleased) up();
          }
        });
        if (actionButton) ControllerIsConnected.isConnected.subscribeWhileAlive(actionButton, actionButton.SetActive);
      }

      void down() {
        // The pressed flag merges sources: touch down followed by controller down emits onDown
        // once, and the first up after that emits onUp once.
        if (pressed || !active()) return;
        pressed = true;
        _onDown.push(F.unit);
      }

      void up() {
        if (!pressed) return;
        pressed = false;
        _onUp.push(F.unit);
      }
    }
  }
}
