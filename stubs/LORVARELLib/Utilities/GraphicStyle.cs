// Stand-in for com.beltelor.LORVARELLib.Utilities.GraphicStyle: a look set in the inspector and given to UI graphics.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Utilities {
  [Serializable]
  public class GraphicStyle {
    public Color color = Color.white;

    public void applyStyle(Graphic graphic) => graphic.color = color;
  }
}
