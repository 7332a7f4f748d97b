/*
 * Color tween for a SpriteRenderer: SetColor writes the renderer's color and SetOriginalColor
 * reads it.
 */
using UnityEngine;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(SpriteRenderer))]
  class TweenColor : TweenColorBase<SpriteRenderer> {
    public override Color SetColor(Color color = new Color()) {
      component.color = color;
      return originalColor;
    }

    public override Color SetOriginalColor() {
      return component.color;
    }
  }
}
