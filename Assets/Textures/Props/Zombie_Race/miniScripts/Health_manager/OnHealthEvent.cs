/*
 * Invokes evt once each time the shared health becomes exactly hp, and rearms whenever health
 * moves to any other value.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine.Events;

namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    class OnHealthEvent : MonoBehaviour, IMB_FixedUpdate
    {
        public int hp = 0;
        public UnityEvent evt = null;
        bool triggered;

        public void FixedUpdate()
        {
            // Health leaving the target value clears triggered, so the next return to that value
            // fires again.
            if (HealthManager.cur.health != hp)
            {
                triggered = false;
                return;
            }

            if (triggered)
                return;

            evt.Invoke();
            triggered = true;
        }
    }
}
