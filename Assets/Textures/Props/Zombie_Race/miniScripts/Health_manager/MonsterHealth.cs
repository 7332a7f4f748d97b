/*
 * Tracks a monster's hit points as a reactive value and subtracts one per qualifying hit.
 * Collisions and triggers first pass a layer check and an optional exact-tag check. DealDamage
 * then applies a per-instance cooldown. While hp stays above zero it fires the damage events; when
 * hp reaches zero it fires the death events once and can destroy the object after a delay.
 */
using UnityEngine;
using UnityEngine.Events;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using Assets.modules.code_events.Events;
using UnityEngine.Serialization;


namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    class MonsterHealth : MonoBehaviour, IMB_OnCollisionEnter2D, IMB_OnTriggerEnter2D, IMB_Awake, IMB_OnEnable
    {
        [SerializeField]
        [FormerlySerializedAs("hp")]
        public int startingHp = 3;
        [SerializeField]
        private bool destroyAfterDeath;
        [SerializeField] private float destroyAfter;
        public LayerMask layerMask = 0;
        public float delayBeetwenHits = 0.5f;
        public bool alsoUseTags = false;
        [TextField(TextFieldType.Tag)]
        public string tagMask = "Untagged";

        public UnityEvent onTakeDamage = null;
        public UnityEvent onDeath = null;

        [SerializeField, CreateDerived]
        private CodeEvent[] onTakeDamageEvent;
        [SerializeField, CreateDerived]
        private CodeEvent[] onDeathEvent;

        float savedTime;
        bool deathTriggered;
        private IRxRef<int> _hp;

        [Inspect, ReadOnly, Expandable(false)]
        public IRxVal<int> hp => _hp;

        /// <summary>
        /// _hp is created in Awake, so hp is null until Awake has run.
        /// </summary>
        public void Awake() => 
            _hp = RxRef.a(startingHp);

        public void OnCollisionEnter2D(Collision2D collision)
        {
            if (!CheckLayers(collision.gameObject))
                return;

            // Unity sends collision messages even to disabled behaviours, so the enabled flag is
            // checked explicitly.
            if (!enabled)
                return;

            DealDamage();

        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (!CheckLayers(collision.gameObject)) return;
            
            if (!enabled) 
                return;
            
            DealDamage();
        }

        bool CheckLayers(GameObject collisionGameObject)
        {
            
            int objectLayer = collisionGameObject.layer;
            
            // The default mask of 0 matches no layer, so a layer must be set before any hit
            // counts.
            if ((1 << objectLayer & layerMask) == 0)    //CHECKING
                return false;

            if (alsoUseTags)
            {
                string objectTag = collisionGameObject.tag;

                if (objectTag != tagMask)
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Public, so it can be called directly, which skips the layer and enabled checks but still
        /// honours the cooldown.
        /// </summary>
        public void DealDamage()
        {
            // A hit exactly at the deadline is still rejected. For example, a hit at 2.0 with
            // delay 0.5 blocks hits until after 2.5.
            if (savedTime >= Time.time)
                return;

            savedTime = Time.time + delayBeetwenHits;

            // With 3 hp, the first two hits leave 2 and then 1 and fire the damage events. The
            // third hit leaves 0 and fires the death events. Later hits push hp below zero without
            // firing any events.
            _hp.value--;

            if (hp.value <= 0)
            {
                if (!deathTriggered)
                {
                    // The UnityEvent fires before the CodeEvent array in both the death and damage
                    // paths.
                    onDeath.Invoke();
                    onDeathEvent.invoke();
                    if(destroyAfterDeath)
                        Destroy(gameObject, destroyAfter);

                }
                // Set outside the check, so repeated hits after death keep returning early with no
                // further events or Destroy calls.
                deathTriggered = true;
                return;
            }


            onTakeDamage.Invoke();
            onTakeDamageEvent.invoke();
        }

        public void OnEnable()
        {

        }

    }
}
