/*
 * Color tween for a Light: SetColor writes the light's color and returns the recorded
 * originalColor, and SetOriginalColor reads the current color.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Light))]
  class TweenDirectionalLightColor : TweenColorBase<Light> {
    public override Color SetColor(Color color = new Color()) {
      component.color = color;
      return originalColor;
    }

    public override Color SetOriginalColor() {
      return component.color;
    }
  }
}
