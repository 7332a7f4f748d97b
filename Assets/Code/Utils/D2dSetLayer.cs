/*
 * After a Destructible2D split, copies each resulting piece's layer onto the piece's first child,
 * if it has one. The listener is attached on enable and removed on disable.
 */
using System.Collections.Generic;
using Destructible2D;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(D2dDestructible))]
  public class D2dSetLayer : MonoBehaviour {
    void OnEnable() {
      GetComponent<D2dDestructible>().OnEndSplit.AddListener(endSplit);
    }

    void OnDisable() {
      GetComponent<D2dDestructible>().OnEndSplit.RemoveListener(endSplit);
    }

    void endSplit(List<D2dDestructible> objects) {
      foreach (var o in objects) {
        if (o.transform.childCount > 0) {
          o.transform.GetChild(0).gameObject.layer = o.gameObject.layer;
        }
      }
    }
  }
}
