using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  /// <summary>
  /// Parental lock entrance button (one from two buttons that should be pressed simultaneously).
  /// </summary>
  public class ParentalButton : MonoBehaviour {
    /// <summary>
    /// Caption of one of the two parental lock buttons.
    /// </summary>
    public Text label;
  }
}
