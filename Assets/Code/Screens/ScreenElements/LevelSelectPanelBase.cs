/*
 * Base for level-select panels: init stores the world, lets the subclass build its buttons, then
 * binds each button to its level, and every button click is forwarded into the shared
 * levelButtonClick stream.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Models;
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
      createButtons(world.binding.numberOfLevels);
      refresh();
    }

    protected abstract void createButtons(int levels);

    protected void addButton(LevelButton button) {
      button.gameObject.SetActive(true);
      button.onClick.subscribe(_levelButtonClick.push);
      buttons.Add(button);
    }

    protected override void OnEnable() => refresh();

    /// <summary>
    /// Each button gets the level whose number equals its index in buttons, so subclasses must add
    /// them in level order. Before init has created any buttons the list is empty and nothing
    /// happens.
    /// </summary>
    protected void refresh() {
      for (var i = 0; i < buttons.Count; i++) {
        buttons[i].setWorld(world, new LevelId(i));
      }
    }
  }
}
