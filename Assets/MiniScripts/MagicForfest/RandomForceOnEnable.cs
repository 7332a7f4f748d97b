/*
 * Each time the object is enabled, pushes the Rigidbody2D found in Awake with a random impulse
 * force and a random impulse torque. If there is no Rigidbody2D, nothing happens. Each force axis
 * is picked between movementFrom and movementTo, and the torque is picked between torqueFrom and
 * torqueTo.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.MagicForfest
{
  public class RandomForceOnEnable : MonoBehaviour, IMB_Awake, IMB_OnEnable, IMB_OnDrawGizmosSelected
    {
    [SerializeField] private Vector2 movementFrom;
    [SerializeField] private Vector2 movementTo;
    [SerializeField] private float torqueFrom;
    [SerializeField, Help(HelpType.Info, "Must have a Rigidbody2D component to work.")]
    private float torqueTo;

    private Rigidbody2D rBody;
    private Vector3 startCord;

    public void Awake()
    {
      this.startCord = this.transform.position;
      this.rBody = this.gameObject.GetComponent<Rigidbody2D>();
    }

    public void OnEnable()
    {
      if (this.rBody == null)
        return;
      // The x and y components are picked separately, so the force direction and size both vary.
      Vector2 force = new Vector2(Random.Range(this.movementFrom.x, this.movementTo.x), Random.Range(this.movementFrom.y, this.movementTo.y));
      float torque = Random.Range(this.torqueFrom, this.torqueTo);
      this.rBody.AddForce(force, ForceMode2D.Impulse);
      // A torque of exactly 0, such as when torqueFrom and torqueTo are both 0, skips the torque
      // call.
      if (torque == 0.0)
        return;
      this.rBody.AddTorque(torque, ForceMode2D.Impulse);
    }

    public void OnDrawGizmosSelected()
    {
    }
  }
}
