/*
 * Shows or hides every direct child of this object so that they follow the controller-connected
 * flag, subscribing from Start for as long as the object lives.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace com.beltelor.ObroVia.Components.Controller {
  public class DisableChildrenOnInactiveController : MonoBehaviour, IMB_Start {
    public void Start() {
      ControllerIsConnected.isConnected.subscribeWhileAlive(gameObject, setActive);
    }

    void setActive(bool active) {
      foreach (Transform t in transform) t.gameObject.SetActive(active);
    }
  }
}
