/*
 * Color tween for a Renderer with several materials: SetColor gives every material in materials
 * the color, while SetOriginalColor reads only the first material's color.
 */
using UnityEngine;
using Assets.Code;
using JetBrains.Annotations;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Renderer))]
  class TweenFerColor : TweenColorBase<Renderer> {
    public override Color SetColor(Color color = new Color()) {
      int count = 0;
      foreach (Material mat in component.materials) {
        component.materials[count++].color = color;
      }
      return originalColor;
    }

    public override Color SetOriginalColor() {
      return component.material.color;
    }
  }
}
