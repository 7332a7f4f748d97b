/*
 * Invokes evt each time the reported hp equals onHp.
 */
using Code.Cars.events;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.MiniScripts.PlayerCarEffects
{
  internal class DoUnityEventOnHp : CarEventOnHpChange
  {
    [SerializeField] private int onHp;
    [SerializeField] private UnityEvent evt;

    public override void onHpChanged(uint newHp)
    {
      // int and uint are compared as long, so a negative onHp never matches.
      if (this.onHp != newHp)
        return;
      this.evt?.Invoke();
    }
  }
}
