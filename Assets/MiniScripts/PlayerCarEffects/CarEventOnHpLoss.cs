/*
 * Fires events when reported hp drops, except when the new value is listed in notOnHp.
 */
using Assets.modules.code_events.Events;
using Code.Cars.events;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.PlayerCarEffects
{
  internal class CarEventOnHpLoss : CarEventOnHpChange
  {
    [SerializeField] private int[] notOnHp;
    [SerializeField, CreateDerived]
    private CodeEvent[] events;

    private uint lastHp;

    public override void onHpChanged(uint newHp)
    {
      // lastHp starts at 0 and hp is unsigned, so the first report can never count as a loss.
      if (newHp < this.lastHp && System.Array.IndexOf(this.notOnHp, (int) newHp) < 0)
        this.events.invoke();
      this.lastHp = newHp;
    }
  }
}
