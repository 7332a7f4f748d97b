/*
 * Base for coroutines that fade a component's color between its current color and the serialized
 * color over a given number of seconds, with subclasses supplying how to read and write that
 * color. Starting any tween stops the one running, and the random variants pick a duration between
 * from and to.
 */
using System.Collections;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  abstract class TweenColorBase<T> : MonoBehaviour {
    [SerializeField] private Color color;
    [SerializeField] private bool randomTween;
    [SerializeField, Inspect("RandomTween")] private float from;
    [SerializeField, Inspect("RandomTween")] private float to;
    
    protected T component;
    protected Color originalColor;
    private UnityEngine.Coroutine coroutine;

    public abstract Color SetColor(Color color = new Color());

    public abstract Color SetOriginalColor();

    public void StartColorTween(float seconds) {
      getComponent();
      originalColor = SetOriginalColor();
      if (coroutine != null) StopCoroutine(coroutine);
      // SetColor(new Color()) writes transparent black at once and returns originalColor, which
      // becomes the tween's other endpoint.
      coroutine = StartCoroutine(ColorTween(seconds, SetColor(new Color())));
    }

    public void StartReverseColorTween(float seconds) {
      getComponent();
      if (coroutine != null) StopCoroutine(coroutine);
      // originalColor is not refreshed here, so the reverse tween returns to the color recorded by
      // the last StartColorTween; before any, it is all zeros.
      coroutine = StartCoroutine(ColorTween(seconds, SetColor(new Color()), true));
    }

    public void StartRandomColorTween() {
      StartColorTween(Random.Range(from, to));
    }

    public void StartRandomReverseColorTween() {
      StartReverseColorTween(Random.Range(from, to));
    }

    IEnumerator ColorTween(float seconds, Color color, bool reverse = false) {
      foreach (var percentage in new CoroutineInterval(seconds.seconds()))
      {
        SetColor(reverse
            ? Color.Lerp(color, this.color, 1 - percentage.value)
            : Color.Lerp(this.color, color, 1 - percentage.value));
        yield return null;
      }

      SetColor(reverse ? originalColor : this.color);
    }

    public void getComponent() {
      if(component == null)
        component = gameObject.GetComponent<T>();
    }

    bool RandomTween() => randomTween;
  }
}
