/*
 * Destroys any object that collides with this one when that object's layer is in layerMask.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Assets.Textures.Props.Zombie_Race.miniScripts {
  class DestroyCollidingObjects : MonoBehaviour, IMB_OnCollisionEnter2D {
    public LayerMask layerMask = 0;

    public void OnCollisionEnter2D(Collision2D collision) {
      var layer = collision.gameObject.layer;
      // Layer 8 tests bit 256 of the mask; the default mask of 0 destroys nothing.
      if ((1 << layer & layerMask) == 0) return;

      Destroy(collision.gameObject);
    }
  }
}
