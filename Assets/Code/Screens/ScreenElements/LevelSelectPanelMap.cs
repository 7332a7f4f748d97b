/*
 * Places one level button, cloned from a template, under each preset map position.
 */
using System.Collections.Generic;
using AdvancedInspector;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
  public class LevelSelectPanelMap : LevelSelectPanelBase, IWorldBoundedScreenElement {
    public LevelButton button;
    public List<RectTransform> buttonPositions;

    protected override void createButtons(int levels) {
      // Levels beyond the number of positions get no button: 20 levels with 15 positions yield 15
      // buttons.
      for (var i = 0; i < levels && i < buttonPositions.Count; i++) addButton(button.clone(parent: buttonPositions[i]));
      button.gameObject.SetActive(false);
    }
  }
}
