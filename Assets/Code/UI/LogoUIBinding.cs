/*
 * Exposes an inspector-set play button offset, 150 units down by default.
 */
using TypeSafe;
using UnityEngine;

namespace Assets.Code.UI {
  public class LogoUIBinding : MonoBehaviour {
    public Vector2 playButtonOffset = new Vector2(0, -150);
  }
}
