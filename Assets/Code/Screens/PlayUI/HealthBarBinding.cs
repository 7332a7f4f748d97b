/*
 * Shows hit points on a block bar and grows the bar's capacity when needed.
 */
using System;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using game_general.Utils.Behaviours;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class HealthBarBinding : MonoBehaviour {
    [SerializeField, NotNull] BlockBar bar;

    public void setActive(bool active) => gameObject.SetActive(active);

    public void init(IRxVal<uint> hp) =>
      hp.subscribeWhileAlive(gameObject, value => {
        // Capacity only grows: hp 5 on a bar of 3 sets the max to 5, and a later hp of 2 keeps the
        // max at 5 with 2 active.
        if (value > bar.maxActions) bar.maxActions = value;
        bar.activeActions = value;
      });
  }

  [Serializable] public class HealthBarBindingOption : UnityOption<HealthBarBinding> { }
}
