/*
 * Seeds the shared HealthManager with this component's hp and turns its state into events on each
 * physics step. A raised hit flag fires eventOnHpLoss and is then cleared. Health is capped at the
 * Awake value. eventToDie fires once when health drops to zero or below.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine.Events;

namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    class Health : MonoBehaviour, IMB_Awake, IMB_FixedUpdate
    {
        public int hp = 0;

        public UnityEvent eventOnHpLoss = null;

        public UnityEvent eventToDie = null;

        private int maxHp = 0;

        private bool triggered = false;

        #region interface methods

        public void Awake()
        {
            // Creates the shared instance on the first Awake; later Awakes reset its health
            // instead.
            if (HealthManager.cur == null)
                HealthManager.Init(hp);
            else HealthManager.cur.health = hp;

            maxHp = hp;

        }

        public void FixedUpdate()
        {
            if (HealthManager.cur.hit)
            {
                eventOnHpLoss.Invoke();
                HealthManager.cur.hit = false;
            }

            // The cap is applied after hit handling, so a heal above maxHp is clipped before the
            // death check runs.
            if(HealthManager.cur.health >= maxHp)
                HealthManager.cur.health = maxHp;

            // triggered is never cleared, so eventToDie fires at most once per component lifetime.
            if (triggered)
                return;


            if (HealthManager.cur.health > 0)
                return;

            eventToDie.Invoke();
            triggered = true;
        }

        #endregion
    }
}
