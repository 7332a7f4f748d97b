/*
 * Inserts a pony customize screen into the flow. Start leads to that screen, its play button leads
 * to world select, and world select leads straight to level select. No car binding is ever
 * selected.
 */
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Functional;
using System.Collections.Immutable;

namespace Assets.Code.Init {
  public class ScreensInitPartPony : ScreensInitPart {
    public readonly Screens.PonyCustomizeScreen.Init ponyScreen;

    public ScreensInitPartPony(
      ScreensInitPartArgs baseArgs, Screens.PonyCustomizeScreen.Init ponyScreen
      ) : base(baseArgs, ImmutableList.Create<IScreen>(ponyScreen)) {
      this.ponyScreen = ponyScreen;

      // Subscribed once in the constructor, so the play button always targets world select.
      ponyScreen.play.onClick.subscribe(_ => sc.changeScreen(screens.worldSelect));
    }

    protected override IUsableScreen onStartClickChangeScreen {
      get { return ponyScreen; }
    }

    protected override IUsableScreen onWorldSelectClickChangeScreen {
      // The cast throws if the level-select screen is not LevelSelectScreen.Init.
      get { return (Screens.Forwarded.LevelSelectScreen.Init) screens.levelSelect.value; }
    }

    protected override Option<CarBinding> selectedCarBinding {
      get { return F.none<CarBinding>(); }
    }
  }
}
