/*
 * On collision with an object in the layer mask, adds hpToChange to the shared HealthManager
 * health. A negative change also raises the hit flag. The cooldown deadline and delay are static,
 * so every instance, and ChangingHealthTrigger too, shares one cooldown.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    class ChangingHealth : MonoBehaviour, IMB_OnCollisionEnter2D
    {
        public LayerMask layerMask = 0;

        public int hpToChange = 1;
        public float Delay = 1.5f;

        [HideInInspector]
        public static float delay = 1.5f;
        [HideInInspector]
        public static float savedTime;
        public void OnCollisionEnter2D(Collision2D collision)
        {

            int objectLayer = collision.gameObject.layer;
            
            // Tests the collider's layer bit in the mask; the default mask of 0 matches no layer.
            if ((1 << objectLayer & layerMask) == 0)    //CHECKING
                return;

            if (savedTime > Time.time)
                return;
            
            // Copies this instance's delay into the static, which ChangingHealthTrigger then
            // reuses.
            delay = Delay;
            savedTime = Time.time + delay;
            
            // The cooldown is consumed even when no HealthManager exists yet.
            if (HealthManager.cur == null)
                return;

            HealthManager.cur.health += hpToChange;

            if (hpToChange >= 0)
                return;

            HealthManager.cur.hit = true;

        }
    }
}
