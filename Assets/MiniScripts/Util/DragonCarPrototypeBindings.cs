/*
 * Exposes the particle system that DragonCarPrototype plays on every shot.
 */
using UnityEngine;

namespace Assets.MiniScripts.Util
{
    class DragonCarPrototypeBindings : MonoBehaviour
    {
        public ParticleSystem prefireParticles;
    }
}
