/*
 * The trigger counterpart of ChangingHealth. It changes the shared health for objects in the mask,
 * whose default of -1 matches every layer.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    class ChangingHealthTrigger : MonoBehaviour, IMB_OnTriggerEnter2D
    {
        public LayerMask layerMask = -1;

        public int hpToChange = 1;

        public void OnTriggerEnter2D(Collider2D collision)
        {
            int objectLayer = collision.gameObject.layer;

            if ((1 << objectLayer & layerMask) == 0)    //CHECKING
                return;

            if (ChangingHealth.savedTime > Time.time)
                return;

            // The static delay is only set by ChangingHealth collisions, so the initial 1.5
            // seconds applies until one of them occurs. After that, the last stored delay applies.
            ChangingHealth.savedTime = Time.time + ChangingHealth.delay;

            if (HealthManager.cur == null)
                return;

            HealthManager.cur.health += hpToChange;

            // Only a loss raises the hit flag, which Health turns into its hp-loss event.
            if (hpToChange >= 0)
                return;

            HealthManager.cur.hit = true;

        }
    }
}
