/*
 * Tracks which colliders are inside this trigger. Exits remove them. Repeated enters count once,
 * and triggerActive is true while any remain.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Code.Utils {
  public class Trigger2DStay : MonoBehaviour, IMB_OnTriggerEnter2D, IMB_OnTriggerExit2D {
    readonly HashSet<Collider2D> inside = new HashSet<Collider2D>();
    public bool triggerActive => inside.Count > 0;

    public void OnTriggerEnter2D(Collider2D collision) => inside.Add(collision);
    public void OnTriggerExit2D(Collider2D collision) => inside.Remove(collision);
  }
}
