/*
 * Animates the "_Cutoff" float of the renderer's material between tweenFrom and tweenTo over a
 * given number of seconds. StartTween goes toward tweenTo and StartReverseTween goes back toward
 * tweenFrom. Both stop any running tween first, so only one coroutine writes the value at a time.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  internal class TweenAlphaCutoff : MonoBehaviour
  {
    [SerializeField] private Renderer spriteRenderer;
    [SerializeField] private float tweenFrom;
    [SerializeField] private float tweenTo;
    private UnityEngine.Coroutine coroutine;

    public void StartTween(float time)
    {
      // Without this stop, two coroutines would overwrite each other's cutoff every frame.
      if (this.coroutine != null)
        this.StopCoroutine(this.coroutine);
      this.coroutine = this.StartCoroutine(this.tween(time, false));
    }

    public void StartReverseTween(float time)
    {
      if (this.coroutine != null)
        this.StopCoroutine(this.coroutine);
      this.coroutine = this.StartCoroutine(this.tween(time, true));
    }

    private System.Collections.IEnumerator tween(float seconds, bool reverse = false)
    {
      foreach (Percentage p in new CoroutineInterval(seconds.seconds(), TimeScale.Regular))
      {
        // Forward: p 0 gives Lerp(to, from, 1) = from, and p 1 gives to. Reverse: p 0 gives to,
        // and p 1 gives from. Renderer.material gives this renderer its own material instance.
        this.spriteRenderer.material.SetFloat("_Cutoff", reverse ? Mathf.Lerp(this.tweenFrom, this.tweenTo, 1f - p.value) : Mathf.Lerp(this.tweenTo, this.tweenFrom, 1f - p.value));
        yield return null;
      }
      // Writes the exact end value, so the result does not depend on the last percentage the
      // interval yielded.
      this.spriteRenderer.material.SetFloat("_Cutoff", reverse ? this.tweenFrom : this.tweenTo);
    }
  }
}
