/*
 * When fired, invokes the codeEvent of each ReferenceEvent in the scene whose ID matches this one,
 * so one trigger can start events placed elsewhere.
 */
using Assets.modules.code_events.Events;
using Assets.MiniScripts.Util;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  internal class DoReferenceEvent : CodeEvent
  {
    [SerializeField] private int ID;

    public override void onEvent()
    {
      // The search runs again on every fire, so a matching object added later is also found.
      foreach (ReferenceEvent referenceEvent in Object.FindObjectsOfType<ReferenceEvent>())
      {
        if (referenceEvent.ID == this.ID)
          referenceEvent.codeEvent.invoke();
      }
    }
  }
}
