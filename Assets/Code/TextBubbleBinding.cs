using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  /// <summary>
  /// Used in TextBubbleManager prefabs.
  /// </summary>
  public class TextBubbleBinding : MonoBehaviour {
    /// <summary>
    /// Prefab references only; this component has no behaviour.
    /// </summary>
    public Text text;
    public DOTweenAnimation popupAnim;
  }
}
