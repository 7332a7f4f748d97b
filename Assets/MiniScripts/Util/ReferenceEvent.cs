using AdvancedInspector;
using Assets.modules.code_events.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  /* Assign this script to a GameObject and assign an ID to it.
   * Assign code events to the ID and activate it with the code event DoReferenceEvent.
   * This can be used when the usage of the Unity editor isn't persisting due to the code events not destroying.*/
  class ReferenceEvent : MonoBehaviour {
    /// <summary>
    /// This component holds data only and runs nothing itself.
    /// </summary>
    [SerializeField] public int ID;
    [SerializeField, CreateDerived] public CodeEvent[] codeEvent;
  }
}
