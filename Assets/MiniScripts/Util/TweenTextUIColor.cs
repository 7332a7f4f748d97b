/*
 * Color tween for a UI Text: SetColor writes the text color and returns originalColor, and
 * SetOriginalColor reads the current color.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Text))]
  class TweenTextUIColor : TweenColorBase<Text> {
    public override Color SetColor(Color color = new Color())
    {
      component.color = color;
      return originalColor;
    }

    public override Color SetOriginalColor()
    {
      return component.color;
    }  
  }
}
