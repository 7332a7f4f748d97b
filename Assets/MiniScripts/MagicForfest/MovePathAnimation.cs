/*
 * Each enable starts a coroutine that moves the transform along the Path points in order at speed
 * units per second. If accelerate is set, the speed is multiplied by a factor that grows every
 * frame. When the index runs past the last point and loop is off, the coroutine marks the path
 * completed and fires onComplete and onCompleteCodeEvents once. i, completed and acceleration are
 * fields, so re-enabling resumes from the current point, and a completed path does not move again.
 */
using System.Collections;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.MiniScripts.MagicForfest
{
  public class MovePathAnimation : MonoBehaviour, IMB_OnEnable
  {
    [SerializeField] private Transform[] Path;
    [SerializeField] private float speed = 2.5f;
    [SerializeField] private bool loop = true;
    [SerializeField, Inspect(nameof (useAcceleration))] private float acceleration = 1f;
    private bool useAcceleration => this.accelerate;
    [SerializeField] private bool accelerate;
    [SerializeField, CreateDerived] private CodeEvent[] onCompleteCodeEvents;
    [SerializeField] private UnityEvent onComplete;

    private bool completed;
    private int i;

    public void OnEnable() => this.StartCoroutine(this.Move());

    private System.Collections.IEnumerator Move()
    {
      // Disabling the component ends the loop; OnEnable starts a new coroutine.
      while (!this.completed && this.enabled)
      {
        if (this.accelerate)
          this.acceleration += this.acceleration / 100f;
        float step = this.accelerate ? (float) ((double) this.speed * (double) this.acceleration * (double) Time.deltaTime) : this.speed * Time.deltaTime;
        this.transform.position = Vector3.MoveTowards(this.transform.position, this.Path[this.i].position, step);
        // Exact equality works because MoveTowards returns the target position exactly once it is
        // within one step.
        if (this.transform.position == this.Path[this.i].position)
        {
          ++this.i;
          // With loop on, the index wraps to 0, so the completion block below never runs.
          if (this.loop && this.i >= this.Path.Length)
            this.i = 0;
        }
        // Reached only without loop, after the last point; completed makes the events fire once.
        if (this.i >= this.Path.Length && !this.completed)
        {
          this.completed = true;
          this.onComplete?.Invoke();
          this.onCompleteCodeEvents?.invoke();
        }
        yield return null;
      }
    }
  }
}
