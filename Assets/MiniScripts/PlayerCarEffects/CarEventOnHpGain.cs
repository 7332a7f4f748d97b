/*
 * Fires events when reported hp rises, except when the new value is listed in notOnHp. The first
 * report only records a baseline, so the initial hp never counts as a gain.
 */
using Assets.modules.code_events.Events;
using Code.Cars.events;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.PlayerCarEffects
{
  internal class CarEventOnHpGain : CarEventOnHpChange
  {
    [SerializeField] private int[] notOnHp;
    [SerializeField, CreateDerived]
    private CodeEvent[] events;

    private bool firstSet = true;
    private uint lastHp;

    public override void onHpChanged(uint newHp)
    {
      if (this.firstSet)
      {
        this.lastHp = newHp;
        this.firstSet = false;
      }
      else
      {
        // Example: lastHp 2 and newHp 3 with notOnHp containing 3 fires nothing. The cast to int
        // lets IndexOf search the int array.
        if (newHp > this.lastHp && System.Array.IndexOf(this.notOnHp, (int) newHp) < 0)
          this.events.invoke();
        // Updated even when nothing fires, so each change is compared with the previous report.
        this.lastHp = newHp;
      }
    }
  }
}
