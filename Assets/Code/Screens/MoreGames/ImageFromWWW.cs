/*
 * Shows a texture that arrives later in a UI Image, with a spinner and a tinted background while
 * loading. Creating an Init clears the image, records itself on the component as the current
 * loader and starts the loading look. When the future completes, the result is applied only if no
 * newer Init has taken the component since. Dispose destroys the loaded texture and sprite and
 * returns to the loading look.
 */
namespace Assets.Code.Screens.MoreGames {
  using AdvancedInspector;
  using System;
  using com.beltelor.LORVARELLib.Concurrent;
  using com.beltelor.LORVARELLib.dispose;
  using com.beltelor.LORVARELLib.Extensions;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Components;
  using UnityEngine;
  using UnityEngine.Serialization;
  using UnityEngine.UI;

  public class ImageFromWWW : MonoBehaviour {
    #region unity fields
    [SerializeField] private Image image;
    [SerializeField, FormerlySerializedAs("loadingSpin")]                  private Image loadingSpinner;
    [SerializeField] private Color loadingBackgroundColor;
    [SerializeField, FormerlySerializedAs("uiClickForwarder")] private UIClickForwarder _uiClickForwarder;
    /// <summary>
    /// The most recent Init on this component; older loaders compare against it and drop results
    /// that arrive late.
    /// </summary>
    private Init current;

    public class Init : IDisposable {
      public readonly ImageFromWWW backing;
      public readonly Future<Texture2D> textureFtr;
      public UIClickForwarder uiClickForwarder => backing._uiClickForwarder;
      private Sprite sprite;

      public Init(ImageFromWWW backing, Future<Texture2D> textureFtr) {
        this.backing = backing;
        this.textureFtr = textureFtr;
        backing.image.sprite = null;
        backing.current = this;
        showLoading(true);

        var self = this;

        textureFtr.onComplete(texture => {
            // If the component was reused for another image before this texture arrived, this
            // result is ignored so it cannot overwrite the newer one.
            if (backing.current != self) return;
            Rect rec = new Rect(0, 0, texture.width, texture.height);
            // The sprite covers the whole texture, has a centered pivot and uses 100 pixels per
            // world unit.
            backing.image.sprite = self.sprite = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100.0f);
            self.showLoading(false);
        });
      }

      public void Dispose() {
        // Destroys the texture only if the future has already produced one.
        foreach (var texture in textureFtr.value) UnityEngine.Object.Destroy(texture);
        if (sprite) UnityEngine.Object.Destroy(sprite);
        showLoading(true);
      }

      private void showLoading(bool show) {
        // While loading, the image is tinted with the loading color; when loaded, white leaves the
        // sprite's colors unchanged.
        backing.image.color = show ? backing.loadingBackgroundColor : Color.white;
        backing.loadingSpinner.gameObject.SetActive(show);
      }
    }
    #endregion
  }
}
