/*
 * Wraps a dialog binding borrowed from a pool, sizing and centring it on construction. A zero size
 * falls back to 600×350. The static factory fills in plain text. Dispose hands the binding back to
 * the pool, after which the window's gameObject belongs to the pool again.
 */
using System;
using com.beltelor.LORVARELLib.Collection;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Dialog {
  public class FloatingWindow : IDisposable {
    public static readonly Vector2 DEFAULT_SIZE = new Vector2(600, 350);

    readonly GameObjectPool<DialogBinding> pool;
    protected readonly DialogBinding binding;
    
    public GameObject gameObject => binding.gameObject;

    protected FloatingWindow(GameObjectPool<DialogBinding> pool, Vector2 size) {
      if (size == default(Vector2)) size = DEFAULT_SIZE;
      this.pool = pool;
      binding = pool.borrow();
      setSize(size);
    }

    /// <summary>
    /// Setting anchoredPosition to zero recentres the window on its anchors each time the size
    /// changes.
    /// </summary>
    public void setSize(Vector2 size) {
      var rect = gameObject.GetComponent<RectTransform>();
      rect.sizeDelta = size;
      rect.anchoredPosition = Vector3.zero;
    }

    public static FloatingWindow a(string text, GameObjectPool<DialogBinding> pool, Vector2 size = default(Vector2)) {
      var w = new FloatingWindow(pool, size);
      w.binding.setupForFloatingWindow(text);
      return w;
    }

    public void Dispose() => pool.release(binding);
  }
}
