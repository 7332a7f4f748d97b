/*
 * On collision with an object whose layer is in the mask, pushes this object's Rigidbody2D with a
 * random impulse and spins it with a random torque. Each impulse axis is drawn between
 * movementFrom and movementTo. The impulse can also add the other body's velocity, scaled per
 * axis. The default mask of 0 matches nothing.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Textures.Props.Zombie_Race.miniScripts
{
    class RandomForceOnCollision : MonoBehaviour, IMB_Awake, IMB_OnCollisionEnter2D
    {
        public LayerMask layerMask = 0;
        public bool inheritVelocity = false;
        public float velocityMultiplierX = 1;
        public float velocityMultiplierY = 1;
        public Vector2 movementFrom;
        public Vector2 movementTo;
        public float torqueFrom = 0;
        public float torqueTo = 0;

        Rigidbody2D rBody;
        public void Awake()
        {
            rBody = gameObject.GetComponent<Rigidbody2D>();
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            int objectLayer = collision.gameObject.layer;
            
            if ((1 << objectLayer & layerMask) == 0)    //CHECKING
                return;

            // Without a Rigidbody2D on this object, collisions have no effect.
            if (!rBody)
                return;

            Vector2 moving = new Vector2(Random.Range(movementFrom.x, movementTo.x), Random.Range(movementFrom.y, movementTo.y));

            if (inheritVelocity)
                if(collision.rigidbody)
                    moving += new Vector2(collision.rigidbody.velocity.x * velocityMultiplierX, collision.rigidbody.velocity.y * velocityMultiplierY);

            float spinning = Random.Range(torqueFrom, torqueTo);

            rBody.AddForce(moving, ForceMode2D.Impulse);

            // A torque roll of exactly 0, the default for both bounds, skips the torque call.
            if(spinning != 0)
                rBody.AddTorque(spinning, ForceMode2D.Impulse);
        }
    }
}
