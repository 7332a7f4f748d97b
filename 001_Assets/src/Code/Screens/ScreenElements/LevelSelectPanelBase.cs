using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Models;
using Assets.Code.Screens.Essential.Level;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens.ScreenElements {
  public abstract class LevelSelectPanelBase : UIBehaviour, IWorldBoundedScreenElement {
    protected readonly List<LevelButton> buttons = new List<LevelButton>();
    protected readonly Subject<LevelId> _levelButtonClick = new Subject<LevelId>();
    public Observable<LevelId> levelButtonClick { get { return _levelButtonClick; } }

    WorldModel world;

    public void init(WorldModel world) {
      this.world = world;
    }

    protected override void OnEnable() => refresh();

    protected void refresh() {
      for (var i = 0; i < buttons.Count; i++) {
        buttons[i].setWorld(world, new LevelId(i));
      }
    }
  }
}
