/*
 * Shows one of two objects, the active star or the inactive one, never both.
 */
#region

using Assets.Code.Models;
using JetBrains.Annotations;
using UnityEngine;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class SmallStarBinding : MonoBehaviour {
    #pragma warning disable 649
    [NotNull] public GameObject activeGO;
    [NotNull] public GameObject inactiveGO;
    #pragma warning restore 649

    public void setActive(bool active) {
      activeGO.SetActive(active);
      inactiveGO.SetActive(!active);
    }
  }
}
