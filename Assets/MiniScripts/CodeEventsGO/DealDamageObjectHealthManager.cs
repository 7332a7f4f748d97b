/*
 * When fired with an object, deals damageToDeal to that object's ObjectHealthManager by adding the
 * negated amount. If the object has none, nothing happens.
 */
using Assets.modules.code_events.Events;
using Assets.MiniScripts.Util;
using UnityEngine;

namespace Assets.MiniScripts.CodeEventsGO
{
  internal class DealDamageObjectHealthManager : CodeEventGameObject
  {
    [SerializeField] private int damageToDeal;
    private ObjectHealthManager ohm;

    public override void onEvent(GameObject go)
    {
      // Reuses the cached manager while hits keep coming from the same object; a different object
      // triggers a new lookup.
      if (this.ohm == null || this.ohm.gameObject != go)
        this.ohm = go.GetComponent<ObjectHealthManager>();
      // Unity's bool conversion is false for a missing or destroyed component.
      if (!this.ohm)
        return;
      this.ohm.AddHealth(-this.damageToDeal);
    }
  }
}
