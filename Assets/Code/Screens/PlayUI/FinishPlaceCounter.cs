/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class FinishPlaceCounter : MonoBehaviour { }
}
