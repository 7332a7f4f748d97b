/*
 * When fired with an object, disables the Collider2D on it. Objects without one are ignored.
 */
using Assets.modules.code_events.Events;
using UnityEngine;

namespace Assets.MiniScripts.CodeEventsGO
{
  internal class TurnOffCollidingObjectCollider : CodeEventGameObject
  {
    public override void onEvent(GameObject go)
    {
      // Only the first Collider2D on the object is turned off; colliders on children are
      // untouched.
      Collider2D component = go.GetComponent<Collider2D>();
      if (component == null)
        return;
      component.enabled = false;
    }
  }
}
