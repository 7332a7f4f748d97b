/*
 * Shared health state, held in one static instance with a health count and a hit flag. Init
 * replaces that instance with a fresh one.
 */
using UnityEngine;

namespace Assets.Textures.Props.Zombie_Race.miniScripts.Health_manager
{
    public class HealthManager
    {
        public static HealthManager cur;

        public int health;
        public bool hit;

        private HealthManager(int hp)
        {
            health = hp;
            hit = false;
        }

        public static void Init(int hp)
        {
            cur = new HealthManager(hp);
        }
    }
}
