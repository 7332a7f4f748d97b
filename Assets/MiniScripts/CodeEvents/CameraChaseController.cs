/*
 * A small state machine that computes camera positions for a chase and for the return to the
 * player camera. chase moves the machine from any state to Chasing. resetChase moves it to
 * Returning, but only from Chasing. getCameraPos is meant to be called every frame: in Chasing it
 * smooth-damps toward the target, and in Returning it lerps from the captured start position to
 * the player camera position on unscaled time. When the return finishes the state goes back to
 * None.
 */
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  public class CameraChaseController
  {
    /// <summary>
    /// Callers read this to know whether getCameraPos has a meaningful result; in None it returns
    /// Vector3.zero.
    /// </summary>
    public CameraChaseController.ChaseState state { get; private set; } = CameraChaseController.ChaseState.None;

    private Transform target;
    private float chaseDuration;
    /// <summary>
    /// Used as the z coordinate of the chase target position, not as a scale.
    /// </summary>
    private float zoom = 0.0f;

    private float resetDuration;
    private float resetStartTime;
    private Vector3 resetStartPos;
    /// <summary>
    /// SmoothDamp carries its velocity across calls through this field, so it is cleared when a
    /// return starts.
    /// </summary>
    private Vector3 cameraChaseVelocity = Vector3.zero;

    public void chase(Transform target, float chaseDuration, float zoom)
    {
      this.chaseDuration = chaseDuration;
      this.target = target;
      this.zoom = zoom;
      this.state = CameraChaseController.ChaseState.Chasing;
    }

    public void resetChase(float duration, Vector3 resetStartPos)
    {
      // A reset only starts from an active chase, so repeat calls during Returning do not restart
      // the timer.
      if (this.state != CameraChaseController.ChaseState.Chasing)
        return;
      this.resetStartPos = resetStartPos;
      this.resetDuration = duration;
      // Unscaled time keeps the return speed independent of Time.timeScale.
      this.resetStartTime = Time.unscaledTime;
      this.state = CameraChaseController.ChaseState.Returning;
      this.cameraChaseVelocity = Vector3.zero;
    }

    public Vector3 getCameraPos(Vector3 currentCameraPos, Vector3 playerCamPos)
    {
      Vector3 cameraPos = Vector3.zero;
      if (this.state == CameraChaseController.ChaseState.Chasing)
      {
        // Keeps the target's x and y and replaces z with zoom.
        Vector3 targetPos = new Vector3(this.target.transform.position.x, this.target.transform.position.y, this.zoom);
        // chaseDuration is SmoothDamp's smooth time, roughly how long the camera takes to catch up
        // with the target.
        cameraPos = Vector3.SmoothDamp(currentCameraPos, targetPos, ref this.cameraChaseVelocity, this.chaseDuration);
      }
      else if (this.state == CameraChaseController.ChaseState.Returning)
      {
        // Example: with resetDuration 2, one second after the reset progress is 0.5 and the camera
        // sits halfway. Lerp clamps t, so values past 1 give playerCamPos.
        float progress = (Time.unscaledTime - this.resetStartTime) / this.resetDuration;
        cameraPos = Vector3.Lerp(this.resetStartPos, playerCamPos, progress);
        // On the frame progress reaches 1, the state drops to None and playerCamPos is still
        // returned.
        if (progress >= 1.0)
          this.state = CameraChaseController.ChaseState.None;
      }
      return cameraPos;
    }

    public enum ChaseState : byte
    {
      None,
      Chasing,
      Returning,
    }
  }
}
