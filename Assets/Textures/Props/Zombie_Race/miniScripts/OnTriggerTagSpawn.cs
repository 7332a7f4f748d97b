/*
 * When an object whose tag equals tagMask enters the trigger, instantiates every prefab in
 * objectToSpawn at this object's position. Each spawn can optionally be parented to the entering
 * collider and moved to a random X within its bounds. With onlyOnce set, only the first matching
 * entry spawns anything.
 */
using UnityEngine;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Textures.Props.Zombie_Race.miniScripts
{
    class OnTriggerTagSpawn : MonoBehaviour, IMB_OnTriggerEnter2D
    {
        [TextField(TextFieldType.Tag)]
        public string tagMask;
        public GameObject[] objectToSpawn;
        public bool onlyOnce = true;
        public bool onCollidingObject = false;
        public bool RandomXInCol = false;
        bool triggered;

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (!enabled) return;

            if (objectToSpawn == null) return;

            if (onlyOnce && triggered) return;



            string objectTag = collision.gameObject.tag;

            if (objectTag != tagMask) return;

            // Set only after the tag matches, so non-matching entries do not use up the single
            // allowed spawn.
            triggered = true;

            foreach (GameObject go in objectToSpawn)
            {
                GameObject clonedObject = Instantiate(go, gameObject.transform.position, Quaternion.identity);

                if (onCollidingObject)
                    clonedObject.transform.parent = collision.transform;

                if (RandomXInCol)
                    clonedObject.transform.position = new Vector3(Random.Range(collision.bounds.min.x, collision.bounds.max.x), clonedObject.transform.position.y, clonedObject.transform.position.z);
            }
        }
    }
}
