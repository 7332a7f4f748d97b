using UnityEngine.UI;

namespace Assets.Code.Utils {
  /// <summary>An invisible graphic: lets an object without one be hit by UI clicks.</summary>
  public class UIEventsHack : Graphic {
    /// <summary>
    /// No vertices, so nothing is drawn, but the rect still takes UI raycasts.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
  }
}
