/*
 * On each physics step, shows or hides sprites by comparing MonsterHealth's hp with a threshold
 * per sprite. Sprite i is visible only while hp is above onHpDisable[i].
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;


namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    [RequireComponent(typeof(MonsterHealth))]
    class MonsterHealthBarController : MonoBehaviour, IMB_FixedUpdate, IMB_Awake
    {
        public SpriteRenderer[] sprites = null;

        public int[] onHpDisable = null;

        private MonsterHealth mh = null;

        public void Awake()
        {
            mh = gameObject.GetComponent<MonsterHealth>();
        }

        public void FixedUpdate()
        {
            int i = 0;
            foreach (SpriteRenderer s in sprites)
            {
                // onHpDisable is indexed in parallel with sprites, so it needs at least as many
                // entries. For example, thresholds {0, 1, 2} at hp 2 show only the first two
                // sprites.
                ControlHealthSprite(onHpDisable[i], s);
                i++;
            }
        }

        void ControlHealthSprite(int hp, SpriteRenderer sr)
        {
            if (mh.hp.value > hp)
                sr.enabled = true;
            else sr.enabled = false;
        }

    }
}
