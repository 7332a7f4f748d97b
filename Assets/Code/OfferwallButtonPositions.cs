/*
 * Moves the offerwall button between two anchor transforms. setPosition reparents it without
 * keeping its world position, so the button takes its local layout from the chosen anchor.
 */
using UnityEngine;

namespace Assets.Code {
  public class OfferwallButtonPositions : MonoBehaviour {
    [SerializeField] private RectTransform _normalPosition, _playScreenPosition;
    [SerializeField] private OfferwallButton _button;

    public RectTransform normalPosition => _normalPosition;
    public RectTransform playScreenPosition => _playScreenPosition;
    public OfferwallButton button => _button;

    public void setPosition(bool inPlayScreen) =>
      button.transform.SetParent(inPlayScreen ? playScreenPosition : normalPosition, false);
  }
}
