/*
 * Fires its code events and UnityEvent once, when the sibling MonsterHealth's hp first equals the
 * configured value. Start subscribes to the filtered reactive hp for a single event. A threshold
 * equal to the starting hp is logged as an error and gets no subscription. OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.Events;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using Assets.modules.code_events.Events;


namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    [RequireComponent(typeof(MonsterHealth))]
    class MonsterHealthOnHp : MonoBehaviour, IMB_Start, IMB_OnDestroy
    {
        [SerializeField]
        private int hp;

        [SerializeField, CreateDerived]
        private CodeEvent[] codeEvents;

        [SerializeField]
        private UnityEvent onHp;

        private ISubscription subscription;

        public void Start()
        {
            // MonsterHealth creates its reactive hp in Awake, which runs before this Start, so
            // mh.hp exists here.
            MonsterHealth mh = gameObject.GetComponent<MonsterHealth>();


            if(mh.startingHp == this.hp)
            {
                // The logged path reads "object <- parent <- ... <- root", built by
                // GetRecursiveName.
                Debug.LogError("\"Monster Health On Hp -> Hp\" can't be equal to \"Monster Health -> Starting Hp\" on object: " + GetRecursiveName(this.gameObject));
            }
            else subscription = (mh.hp.filter(hp => hp == this.hp)).subscribeForOneEvent(_ =>
            {
                codeEvents.invoke();
                onHp.Invoke();

            });

        }


        public void OnDestroy()
        {
            // When the values are equal no subscription was made, so there is nothing to release.
            if (gameObject.GetComponent<MonsterHealth>().startingHp == this.hp)
                return;
            subscription?.unsubscribe();
        }

        private string GetRecursiveName(GameObject go) => go.name + ((go.transform.parent != null) ? " <- " + GetRecursiveName(go.transform.parent.gameObject) : "");

    }
}
