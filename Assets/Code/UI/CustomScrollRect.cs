using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI {
  /// <summary>A <see cref="ScrollRect"/> that tells whether its content is wider than its view (so has to be scrolled).</summary>
  public class CustomScrollRect : ScrollRect {
    readonly IRxRef<bool> _contentFitsHorizontal = RxRef.a(false);
    public IRxVal<bool> contentFitsHorizontal => _contentFitsHorizontal;

    protected override void LateUpdate() {
      base.LateUpdate();
      var view = viewport ? viewport : (RectTransform) transform;
      // True only when the scaled content is wider than the view, and false with no content. Falls
      // back to its own rect when no viewport is set.
      _contentFitsHorizontal.value = content && content.rect.width * content.localScale.x > view.rect.width;
    }
  }
}
