/*
 * Drives a 2D body at a constant rightward speed, with vertical speed from the up and down arrows.
 * It also fires bullet prefabs in an endless coroutine loop. Start finds the
 * DragonCarPrototypeBindings child, which supplies both the spawn point and the prefire particles,
 * and then starts the loop. AddBulletUpgrade shifts which prefab the loop spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.MiniScripts.Util
{
    class DragonCarPrototype : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody2D carBody;

        [SerializeField]
        private float forceVertical;

        [SerializeField]
        private float forceRight;

        [SerializeField]
        private GameObject[] bullets;

        [SerializeField]
        private float bulletShootDelay;

        private Transform shootPostion;
        private DragonCarPrototypeBindings shootingBindings;

        private int currentBullet;

        void Start()
        {
            shootingBindings = GetComponentInChildren<DragonCarPrototypeBindings>();
            shootPostion = shootingBindings.transform;
            StartCoroutine("FireBullet");
        }

        public void AddBulletUpgrade(int amount)
        {
            // Rejects any change that would push the index outside the bullets array. For example,
            // with 3 prefabs at index 2, +1 is ignored, while -2 moves to index 0.
            if (currentBullet + amount < 0 || currentBullet + amount >= bullets.Length) return;
            currentBullet += amount;
        }

        void FixedUpdate()
        {
            float verticalSpeed = 0;

            if (Input.GetKey(KeyCode.UpArrow))
                verticalSpeed = forceVertical;
            // Down is checked after Up, so holding both keys moves the body downward.
            if (Input.GetKey(KeyCode.DownArrow))
                verticalSpeed = -forceVertical;

            carBody.velocity = new Vector2(forceRight, verticalSpeed);
        }

        IEnumerator FireBullet()
        {
            Instantiate(bullets[currentBullet], shootPostion.position, Quaternion.identity);
            shootingBindings.prefireParticles.Play();
            yield return new WaitForSeconds(bulletShootDelay);
            // Each run restarts itself by name after the delay, so firing repeats for as long as
            // the coroutine is not stopped.
            StartCoroutine("FireBullet");
        }
    }
}
