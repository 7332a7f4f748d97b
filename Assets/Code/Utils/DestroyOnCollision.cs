/*
 * On the first collision with a layer in mask, waits delay seconds in fixed updates and then emits
 * particles and destroys the object. It then pushes nearby dynamic bodies with ray-cast impulses
 * and spawns instantiatePrefabOnDestoy, copying the sprite material unless doNotTransferMaterial
 * is set. The exploded flag makes later hits do nothing.
 */
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace Assets.Code.Utils {
  public class DestroyOnCollision : MonoBehaviour {
    public PooledParticles particlesPrefab;
    public GameObject instantiatePrefabOnDestoy;
    public LayerMask mask = SRLayers.Terrain.mask;
    public bool doNotTransferMaterial;
    public float delay = 1.0f;
    public float explosionStrength;
    public LayerMask explodeMask = -1;
    public float explosionDistance;

    bool exploded = false;

    /// <summary>
    /// An OnEnable method, even an empty one, makes Unity show the component's enabled checkbox,
    /// which the collision handler reads.
    /// </summary>
    void OnEnable() {}

    void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      // Tests whether the other object's layer bit is set in mask.
      if ((1 << collision.gameObject.layer & (int) mask) != 0) {
        if (exploded) return;
        exploded = true;
        ASync.WithDelayFixedUpdate(gameObject, delay, () => {
          if (particlesPrefab) {
            particlesPrefab.emit(transform.position, transform.rotation);
          }
          // Then destroy
          Destroy(gameObject);
          // And explode, this is a bit hacky, since it references other objects by layers.
          explode();
          // And finally instantiate the other object.
          if (instantiatePrefabOnDestoy != null) {
            // Destroy takes effect only at the end of the frame, so transform and gameObject are
            // still readable here.
            var go = Instantiate(instantiatePrefabOnDestoy, transform.position, transform.rotation);
            if (!doNotTransferMaterial) transferMaterial(gameObject, go);
          }
        });
      }

    }

    static void transferMaterial(GameObject thiz, GameObject that) {
      if (thiz == null || that == null) return;
      var thiz_sp = thiz.GetComponent<SpriteRenderer>();
      var that_sp = that.GetComponent<SpriteRenderer>();
      if (thiz_sp == null || that_sp == null) return;
      that_sp.sharedMaterial = thiz_sp.sharedMaterial;
    }

    void explode() {
      if (explosionStrength < 0.0001f) return;
      Vector2 origin = transform.position;
      var distance = explosionDistance;
      const int rayCount = 15;
      for (int i = 0; i < rayCount; i++) {
        // 15 rays spaced 24° apart cover the full circle, and each ray pushes only the first
        // dynamic body it hits.
        float angle = (Mathf.PI * 2 * i) / rayCount;
        Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

        var hit = Physics2D.Raycast(origin, dir, distance, explodeMask);

        if (hit.rigidbody != null && hit.rigidbody.bodyType == RigidbodyType2D.Dynamic) {
          var dist = hit.distance;

          // The impulse falls linearly with hit distance and is split across the rays. For
          // example, strength 30, range 5 and a hit at 2 give (3 / 5) × 30 / 15 = 1.2.
          var strength = (((distance - dist) / distance) * explosionStrength) / rayCount;

          if (strength > 0.000001f) {
            hit.rigidbody.AddForceAtPosition(dir * strength,
              hit.point,
              ForceMode2D.Impulse);
          }
        }
      }
    }
  }
}
