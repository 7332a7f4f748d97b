/*
 * On touching a Terrain-layer collider, waits delay seconds in fixed updates, then emits smoke at
 * its position and destroys itself.
 */
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace Assets.Code.Utils {
  class DestroyOnCollisionWithGround : MonoBehaviour {
    public float delay = 1.0f;

    void OnCollisionEnter2D(Collision2D collision) {
      if (collision.gameObject.layer == (int) SRLayers.Terrain)
        ASync.WithDelayFixedUpdate(gameObject, delay, () => {
          WaterSplash.smoke(transform.position);
          Destroy(gameObject);
        });
    }
  }
}
