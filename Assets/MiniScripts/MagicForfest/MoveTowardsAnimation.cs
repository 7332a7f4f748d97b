/*
 * Moves the object toward moveTo each frame in one of three modes. Time mode interpolates from the
 * position captured at enable to the target over time seconds. Acceleration mode raises the speed
 * every frame by speed / accelaration. Deceleration mode starts at startingSpeed and lowers it
 * every frame by deceleration. The target counts as reached when each axis is within bounds, or,
 * in time mode, once the elapsed time passes time. Reaching it fires afterReached and codeEvent
 * once. With onlyOnce, Update stops for good. Without it, movement resumes if the target moves
 * away, and the events can fire again.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.MiniScripts.MagicForfest
{
  public class MoveTowardsAnimation : MonoBehaviour, IMB_OnEnable, IMB_Update
  {
    [SerializeField] private Transform moveTo;
    [SerializeField] private float bounds = 2f;
    [SerializeField] private bool onlyOnce = true;
    [SerializeField] private bool useTime = false;
    [SerializeField, Inspect(nameof(DontUseTime))] private bool useDeceleration = false;
    [SerializeField, Inspect(nameof(UseTime))] private float time = 0.0f;
    [SerializeField, CreateDerived] private CodeEvent[] codeEvent;
    [SerializeField] private UnityEvent afterReached;
    [SerializeField, Inspect(nameof(DontUseTimeAndDecelarate))] private float speed;
    [SerializeField, Inspect(nameof(DontUseTimeAndDecelarate)), Range(0.1f, 10000f), Help(HelpType.Info, "Lower accelarate value = faster movement\nHigher accelarate value = slower movement")]
    private float accelaration;

    [SerializeField, Inspect(nameof(Deceleration))] private float minimumSpeed;
    [SerializeField, Inspect(nameof(Deceleration))] private float startingSpeed;
    [SerializeField, Inspect(nameof(Deceleration)), Range(0.0001f, 100f)] private float deceleration;

    private bool happened;
    private bool invoked = false;
    private Vector3 start;
    private float curTime = 0.0f;
    private float spd = 0.0f;

    public void OnEnable()
    {
      if (this.useDeceleration)
        this.spd = this.startingSpeed;
      // The start position is used only by time mode, so it restarts from wherever the object is
      // on each enable.
      this.start = this.gameObject.transform.position;
      this.curTime = 0.0f;
      // Acceleration mode divides by accelaration, so this logs an error for a zero value; Update
      // then skips moving.
      if (this.accelaration == 0.0 && (!this.useTime) && (!this.useDeceleration))
        Debug.LogError("Accelaration of " + this.gameObject.name + " can't be 0");
    }

    public void Update()
    {
      if (this.happened)
        return;
      if (this.moveTo != null)
      {
        // In the speed modes curTime stays 0, so with the default time of 0 only the bounds check
        // can end the movement.
        if (this.InBounds(this.bounds) || this.curTime > this.time)
        {
          if (this.onlyOnce)
            this.happened = true;
          // While the object stays in bounds without onlyOnce, invoked keeps the events from
          // firing every frame.
          if (this.invoked)
            return;
          this.afterReached?.Invoke();
          this.codeEvent.invoke();
          this.invoked = true;
        }
        else
        {
          if (this.useTime)
          {
            this.invoked = false;
            this.curTime += Time.deltaTime;
            // Each axis is start plus the interpolated difference from Delta.
            this.gameObject.transform.position = new Vector3(this.Delta(this.moveTo.position.x, this.start.x) + this.start.x, this.Delta(this.moveTo.position.y, this.start.y) + this.start.y, this.Delta(this.moveTo.position.z, this.start.z) + this.start.z);
          }
          else
          {
            if (this.accelaration == 0.0 && !this.useDeceleration)
              return;
            this.invoked = false;
            // Example: speed 10 and accelaration 100 add 0.1 per frame, about 6 units/s after 60
            // frames. With deceleration, startingSpeed 5 and deceleration 0.1 give 3 after 20
            // frames. Both modes count per frame, not per second.
            this.spd += this.useDeceleration ? -1f * this.deceleration : this.speed / this.accelaration;
            // minimumSpeed is a floor in both speed modes, although the inspector shows it only
            // for deceleration. spd keeps its value across enables unless deceleration resets it.
            if (this.spd <= this.minimumSpeed)
              this.spd = this.minimumSpeed;
            this.gameObject.transform.position = Vector3.MoveTowards(this.gameObject.transform.position, this.moveTo.position, this.spd * Time.deltaTime);
          }
        }
      }
    }

    /// <summary>
    /// Linear share of the distance: start 0, end 10, time 2 and curTime 0.5 give 2.5.
    /// </summary>
    private float Delta(float end, float start) => (end - start) * this.curTime / this.time;

    private bool Deceleration() => this.useDeceleration && (!this.useTime);

    private bool DontUseTime() => !this.useTime;

    private bool DontUseTimeAndDecelarate() => !this.useTime && !this.useDeceleration;

    private bool UseTime() => this.useTime;

    private bool InBounds(float bounds)
    {
      return this.InBoundsPoint(bounds, this.gameObject.transform.position.x, this.moveTo.position.x) && this.InBoundsPoint(bounds, this.gameObject.transform.position.y, this.moveTo.position.y) && this.InBoundsPoint(bounds, this.gameObject.transform.position.z, this.moveTo.position.z);
    }

    /// <summary>
    /// Inclusive range check: with bounds 2 and a target at 5, values from 3 to 7 count as in
    /// bounds.
    /// </summary>
    private bool InBoundsPoint(float bounds, float point, float moveToPoint) => !(point < (double) moveToPoint - (double) bounds || point > (double) moveToPoint + (double) bounds);
  }
}
