/*
 * When fired, applies torque to body with the chosen ForceMode2D. The torque is either a random
 * value between from and to or the fixed rotation value, depending on randomRotation. The Inspect
 * attributes show only the fields the current choice uses.
 */
using Assets.modules.code_events.Events;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  internal class RotateRigidBody2D : CodeEvent
  {
    [SerializeField] private Rigidbody2D body;
    [SerializeField] private bool randomRotation;
        [SerializeField, Inspect(nameof (RandomRotation))]
    private float from;

    [SerializeField, Inspect(nameof(RandomRotation))]
    private float to;
    [SerializeField, Inspect(nameof(NotRandomRotation))]
    private float rotation;
    
    [SerializeField] private ForceMode2D mode;
    /// <summary>
    /// Visibility callbacks for AdvancedInspector; they do not affect the torque itself.
    /// </summary>
    private bool RandomRotation() => this.randomRotation;

    private bool NotRandomRotation() => !this.randomRotation;

    public override void onEvent() => this.body.AddTorque(this.randomRotation ? Random.Range(this.from, this.to) : this.rotation, this.mode);
  }
}
