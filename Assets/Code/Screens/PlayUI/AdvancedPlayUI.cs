/*
 * Builds the play-screen controls for the advanced car: go and brake zones, a tilt button pair and
 * two achievement panels. The go, brake and tilt streams are zipped into one CarInput stored in
 * _carInput. The enable flags show or hide the zones, and each achievement's check mark follows a
 * reactive value chosen by the achievement's type.
 */
using Assets.Code.Screens.Bindings;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.unity_serialization;
using InControl;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class AdvancedPlayUI : PlayUI {
    [SerializeField, NotNull] GameObject goZone, brakeZone;
    [SerializeField, NotNull] DualButtonModule tilt;
    [SerializeField, NotNull] AchievementInfoBinding achievement1, achievement2;

    public new class Init : PlayUI.Init {
      public Init(
        AdvancedPlayUI binding, PlayScreen.Init.LevelInit screen, AdvancedCar car,
        WorldBinding.LevelAchievments achievements, UnityOptionGraphicStyle tricksGraphicStyleOpt,
        PausePanelBinding pausePanel, IRxRef<bool> goEnabled, IRxRef<bool> tiltEnabled, IRxRef<bool> actionsEnabled
      ) : base(binding, car, tricksGraphicStyleOpt, pausePanel, actionsEnabled) {
        var actions = InputController.playerActions;
        var tilt = new DualButtonModule.Init(
          binding, binding.tilt, new[] { actions.left }, new[] { actions.right }, playing
        );
        // A change in any of the three streams rebuilds the whole input: go and brake decide the
        // drive mode through BaseCar.driveMode, and tilt passes straight through.
        held(binding, binding.goZone, actions.a).zip(held(binding, binding.brakeZone, actions.b), tilt.outputRx)
          .subscribeWhileAlive(binding.gameObject, t =>
            _carInput = new PlayScreen.CarInput(BaseCar.driveMode(t._1, t._2), t._3)
          );
        goEnabled.subscribeWhileAlive(binding.gameObject, enabled => {
          binding.goZone.SetActive(enabled);
          binding.brakeZone.SetActive(enabled);
        });
        tiltEnabled.subscribeWhileAlive(binding.gameObject, binding.tilt.gameObject.SetActive);

        show(binding.achievement1, achievements.achievement1, screen, car);
        show(binding.achievement2, achievements.achievement2, screen, car);
      }

      bool playing() => pauseState.value == PauseState.PLAYING;

      IRxVal<bool> held(AdvancedPlayUI binding, GameObject zone, PlayerAction action) {
        var button = new PlayUIButton(binding, new[] { zone }, new[] { action }, disabledChecker: playing);
        // True from button down until button up, and false before any press.
        return button.onDown.map(_ => true).join(button.onUp.map(_ => false)).toRxVal(false);
      }

      static void show(
        AchievementInfoBinding info, WorldBinding.Achievment achievement, PlayScreen.Init.LevelInit screen, AdvancedCar car
      ) {
        info.text.text = achievement.description();
        info.setIconAchievement(achievement.type);
        IRxVal<bool> achieved;
        switch (achievement.type) {
          case WorldBinding.AchievementType.TIME:
            // Recomputed only when playState changes, reading levelPlayTime at that moment; the
            // cast truncates, so 30.9 seconds meets a limit of 30.
            achieved = screen.playState.map(state =>
              state == PlayScreen.PlayState.FINISHED && (int) screen.levelPlayTime <= achievement.value
            );
            break;
          case WorldBinding.AchievementType.STAR:
            // Any collected star counts.
            achieved = screen.achievementStars.map(stars => stars > 0);
            break;
          case WorldBinding.AchievementType.BACKFLIPS:
            achieved = car.backflips.map(flips => flips >= achievement.value);
            break;
          // Every type other than TIME, STAR and BACKFLIPS uses the front flip count.
          default:
            achieved = car.frontflips.map(flips => flips >= achievement.value);
            break;
        }
        // The check mark's object is active exactly while the value is true.
        achieved.subscribeWhileAlive(info.gameObject, info.checkActive.SetActive);
      }
    }
  }
}
