/*
 * Builds the in-play HUD for a car: a Unity component holds the scene references, and its nested
 * Init wires them to reactive inputs when it is constructed. Init combines the pause state with
 * the go, tilt and action toggles, creates the go and back buttons, and optionally instantiates a
 * tilt module. It then zips the forward, back and tilt streams into one tuple and stores it as the
 * car input each time the subscription fires. The constructor params struct carries everything
 * Init needs. Subclasses extend Init and reuse its protected go button, UI position and active
 * flags.
 */
using System;
using Assets.Code.Screens.Bindings;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using game_general.Utils.Behaviours;
using InControl;
using JetBrains.Annotations;
using TypeSafe;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.dispose;
using Assets.Code.Sounds;
using Assets.modules.code_events.Events;
using UnityEngine.SceneManagement;
using AdvancedInspector;
using static com.beltelor.ObroVia.Components.Controller.InputController;

namespace Assets.Code.Screens.PlayUI {
  public class StandardPlayUI : PlayUI {

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name "goButton" when existing
    /// scenes and prefabs are loaded.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("goButton")]
    [NotNull] public UIDownUpForwarder goZone;
    [SerializeField, NotNull, FormerlySerializedAs("goButtonImage"), Help(HelpType.Info, "Reference to the go forward image component.")] Image _goButtonImage;
    public Image goButtonImage => _goButtonImage;
    /// <summary>
    /// Toggled together with _goButtonImage whenever goEnabled changes, while the goZone click
    /// object itself is left alone.
    /// </summary>
    [SerializeField, NotNull, Help(HelpType.Info, "Reference to the go forward button visual part, without the click zone.")] GameObject goButtonImageGO;
    /// <summary>
    /// Enabled only while go is enabled and a controller is connected.
    /// </summary>
    [SerializeField, NotNull] Image[] goControllerImages;
    [SerializeField, NotNull] Transform uIPosition;
    /// <summary>
    /// Optional: when it is set, an instance is created under uIPosition; when it is absent there
    /// is no tilt module and tilt input is a constant 0.
    /// </summary>
    [SerializeField, NotNull, DontAllowSceneObject] DualButtonOption tiltPrefab;
    /// <summary>
    /// Local vertical offset applied to uIPosition while moveGUIUp is true; with the default 75 the
    /// HUD sits at y = 75, otherwise at y = 0.
    /// </summary>
    [SerializeField] int bannerOffsetY = 75;
    [SerializeField, NotNull] HealthBarBindingOption healthBar;
    [SerializeField, NotNull] BackButtonBindingOption backButtonOpt;

    /// <summary>
    /// Immutable bundle of Init's inputs; goEnabled, tiltEnabled and actionsEnabled are writable
    /// refs the caller can flip at runtime to show or hide controls.
    /// </summary>
    public struct StandardPlayUIConstructorParams {
      public readonly WorldBinding selectedWorld;
      public readonly IRxVal<bool> moveGUIUp;
      public readonly Option<IRxVal<uint>> hpOpt;
      public readonly BaseCar car;
      public readonly UnityOptionGraphicStyle graphicStyleOpt;
      public readonly PausePanelBinding pausePanel;
      public readonly IRxRef<bool> goEnabled;
      public readonly IRxRef<bool> tiltEnabled;
      public readonly IRxRef<bool> actionsEnabled;

      public StandardPlayUIConstructorParams(
        WorldBinding selectedWorld,
        IRxVal<bool> moveGUIUp,
        Option<IRxVal<uint>> hpOpt,
        BaseCar car,
        UnityOptionGraphicStyle graphicStyleOpt,
        PausePanelBinding pausePanel,
        IRxRef<bool> goEnabled,
        IRxRef<bool> tiltEnabled,
        IRxRef<bool> actionsEnabled
      ) {
        this.selectedWorld = selectedWorld;
        this.moveGUIUp = moveGUIUp;
        this.hpOpt = hpOpt;
        this.car = car;
        this.graphicStyleOpt = graphicStyleOpt;
        this.pausePanel = pausePanel;
        this.goEnabled = goEnabled;
        this.tiltEnabled = tiltEnabled;
        this.actionsEnabled = actionsEnabled;
      }
    }

    public class Init : PlayUI.Init {
      public readonly StandardPlayUI backing;
      protected Transform uiPositionTransform => backing.uIPosition;
      protected readonly Option<DualButtonModule.Init> tiltInitOpt;
      protected readonly PlayUIButton go;

      protected readonly IRxVal<bool> goActive;
      protected readonly IRxVal<bool> tiltActive;
      protected readonly IRxVal<bool> actionsActive;

      /// <summary>
      /// Message logged when an optional reference that the given parameters require is absent.
      /// </summary>
      string initErrorMsg(string property) => $"Initializing {nameof(StandardPlayUI)}({backing.name}) with {property}, " +
                                              $"but it is not defined!";

      bool isGoActive() => goActive.value;
      bool isTiltActive() => tiltActive.value;

      /// <summary>
      /// Unpacks the zipped tuple: the inner pair is (forward pressed, back pressed) and the float
      /// is tilt. driveMode turns the pair into a drive mode, which is stored with the tilt in the
      /// inherited _carInput.
      /// </summary>
      void setCarInput(Tpl<Tpl<bool, bool>, float> input) =>
        _carInput = new PlayScreen.CarInput(BaseCar.driveMode(input._1._1, input._1._2), input._2);

      public Init(StandardPlayUI backing, StandardPlayUIConstructorParams parameters) : base(backing, parameters) {
        this.backing = backing;
        // Each flag is true only while the game is not paused and its toggle is on; for example,
        // paused with goEnabled true gives false.
        goActive = pauseState.zip(parameters.goEnabled).map(tpl => tpl._1 != PauseState.PAUSED && tpl._2);
        tiltActive = pauseState.zip(parameters.tiltEnabled).map(tpl => tpl._1 != PauseState.PAUSED && tpl._2);
        actionsActive = pauseState.zip(parameters.actionsEnabled).map(tpl => tpl._1 != PauseState.PAUSED && tpl._2);

        // Controller button hints need both conditions: go enabled and a controller connected.
        parameters.goEnabled.zip(ControllerIsConnected.isConnected)
          .subscribeWhileAlive(backing.gameObject, t => {
             foreach (var image in backing.goControllerImages) {
               image.enabled = t._1 && t._2;
             }
           });

        // The go visuals and every health bar present are shown or hidden together with goEnabled.
        parameters.goEnabled.subscribeWhileAlive(
                                                 backing.gameObject,
                                                 enabled => {
                                                   backing._goButtonImage.enabled = enabled;
                                                   backing.goButtonImageGO.SetActive(enabled);
                                                   var goHealthBarEnum = backing.healthBar.value.GetEnumerator();
                                                   while (goHealthBarEnum.MoveNext()) {
                                                     goHealthBarEnum.Current.setActive(enabled);
                                                   }
                                                 }
                                                );

        // The go button listens to the goZone object and action a, and receives isGoActive as its
        // disabledChecker.
        go = new PlayUIButton(
                              backing,
                              new[] { backing.goZone.gameObject },
                              new[] { playerActions.a },
                              disabledChecker: isGoActive
                             );
        // Holds true from a down event until the next up event, and is false before any press.
        var goForward =
          go.onDown.map(_ => true)
            .join(go.onUp.map(_ => false))
            .toRxVal(false);

        // Mapping over the optional prefab means instantiation and module creation run only when a
        // prefab is set.
        tiltInitOpt =
          backing.tiltPrefab.value
            .map(tiltPrefab => {
              var module = Instantiate(
                                       tiltPrefab,
                                       backing.uIPosition
                                      );

              return new DualButtonModule.Init(
                                               module,
                                               module,
                                               new[] { playerActions.left, playerActions.leftTrigger },
                                               new[] { playerActions.right, playerActions.rightTrigger },
                                               isTiltActive
                                              );
            });

        // Both tilt buttons are recolored only when the world requests it and a tilt module
        // exists.
        if (parameters.selectedWorld.tiltControlsColorsBeingUsed) {
          var tiltInitEnumerator = tiltInitOpt.GetEnumerator();
          while (tiltInitEnumerator.MoveNext()) {
            var tiltInit = tiltInitEnumerator.Current;
            tiltInit.backing.leftImage.color = parameters.selectedWorld.tiltControlsColor;
            tiltInit.backing.rightImage.color = parameters.selectedWorld.tiltControlsColor;
          }
        }

        parameters.moveGUIUp.subscribeWhileAlive(
                                                 backing.gameObject,
                                                 HUDUp => {
                                                                // Also sets x and z to 0, so any local x offset on
                                                                // uIPosition is overwritten on every emission.
                                                                backing.uIPosition.localPosition = new Vector3(0, HUDUp ? backing.bannerOffsetY : 0);
                                                              }
                                                );

        // Stays a constant false when no back button is configured, so no back input is ever
        // produced in that case.
        IRxVal<bool> goBack = RxRef.a(false);
        var backButtonOptEnumerator = backing.backButtonOpt.value.GetEnumerator();

        while (backButtonOptEnumerator.MoveNext()) {
          var backButton = backButtonOptEnumerator.Current;
          var menuButton = backButton.backButton;
          // This button's disabledChecker reads the raw goEnabled value rather than goActive, so
          // the pause state is not part of the check.
          backButton.enable();
          var goBackButton = new PlayUIButton(
                                backing,
                                new[] { menuButton.button.gameObject },
                                new[] { playerActions.b, playerActions.downKey },
                                disabledChecker: () => parameters.goEnabled.value
                               );
          // Down and up also invoke the menu button's own pressed and released callbacks, so its
          // visuals follow keyboard and controller presses as well.
          var downObs =
            goBackButton.onDown
              .map(_ => {
                     menuButton.buttonPressed.invoke();
                     return true;
                   });

          var upObs =
            goBackButton.onUp
              .map(_ => {
                     menuButton.buttonReleased.invoke();
                     return false;
                   });

          // Inside the loop, goBack is replaced with this button's down/up stream, starting at
          // false.
          goBack = downObs.join(upObs)
                       .toRxVal(false);
        }

        // Tilt
        var tilt = tiltInitOpt
                     .map(i => i.outputRx)
                     .getOrElse(RxRef.a(0f));

        // The nesting produces ((forward, back), tilt), which is the exact shape setCarInput
        // unpacks.
        var inputObs =
          goForward
            .zip(goBack)
            .zip(tilt);
        inputObs.subscribeWhileAlive(backing.gameObject, setCarInput);

        // When hp is given, the health bar is bound to it, and a missing health bar is logged as
        // an error; when hp is absent, any health bar is hidden.
        if (parameters.hpOpt.isSome) {
          var hp = parameters.hpOpt.get;
          if (backing.healthBar.isSome) {
            backing.healthBar.value.get.init(hp);
          }
          else {
            if (Log.isError) Log.error(initErrorMsg("healthBar"));
          }
        }
        else {
          var healthBarEnum = backing.healthBar.value.GetEnumerator();

          while (healthBarEnum.MoveNext()) {
            HealthBarBinding hpBinding = healthBarEnum.Current;
            hpBinding.setActive(false);
          }
        }
      }
    }
  }
}
