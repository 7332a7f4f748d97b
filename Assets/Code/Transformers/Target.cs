/*
 * Counts down hit points on each hit, raises onHit every time, and raises onDestroy when the count
 * reaches exactly zero.
 */
using Assets.modules.code_events.Events;
using AdvancedInspector;
using UnityEngine;

namespace Assets.Code.Transformers {
  public class Target : MonoBehaviour {
    [SerializeField] private int hitPoints = 1;
    [SerializeField, CreateDerived] private CodeEvent[] onHit;
    [SerializeField, CreateDerived] private CodeEvent[] onDestroy;

    public void hit() {
      hitPoints--;
      onHit.invoke();
      if (hitPoints == 0) onDestroy.invoke();
    }
  }
}
