using System.Collections.Generic;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.ScreenElements {
  public class LevelSelectPanelMap : LevelSelectPanelBase, IWorldBoundedScreenElement {
    public LevelButton button;
    public List<RectTransform> buttonPositions;
  }
}
