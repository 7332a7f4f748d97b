/*
 * Alternates between two event lists: the first DoToggleEvent call runs first, the next runs
 * second, and so on, because Toggle flips the flag and returns its new value.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class ToggleEvent : MonoBehaviour {
    [SerializeField, CreateDerived] private CodeEvent[] first;
    [SerializeField, CreateDerived] private CodeEvent[] second;
    private bool toggled;

    public void DoToggleEvent() => (Toggle() ? first : second).invoke();

    private bool Toggle() => toggled = !toggled;
  }
}
