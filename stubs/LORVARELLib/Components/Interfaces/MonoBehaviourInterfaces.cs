// Stand-in for com.beltelor.LORVARELLib.Components.Interfaces: one interface per Unity message a MonoBehaviour implements.
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.Interfaces {
  public interface IMB_Awake { void Awake(); }
  public interface IMB_Start { void Start(); }
  public interface IMB_Update { void Update(); }
  public interface IMB_FixedUpdate { void FixedUpdate(); }
  public interface IMB_LateUpdate { void LateUpdate(); }
  public interface IMB_OnEnable { void OnEnable(); }
  public interface IMB_OnDisable { void OnDisable(); }
  public interface IMB_OnDestroy { void OnDestroy(); }
  public interface IMB_OnValidate { void OnValidate(); }
  public interface IMB_OnDrawGizmos { void OnDrawGizmos(); }
  public interface IMB_OnDrawGizmosSelected { void OnDrawGizmosSelected(); }
  public interface IMB_OnTriggerEnter2D { void OnTriggerEnter2D(Collider2D collider); }
  public interface IMB_OnTriggerExit2D { void OnTriggerExit2D(Collider2D collider); }
  public interface IMB_OnCollisionEnter2D { void OnCollisionEnter2D(Collision2D collision); }
  public interface IMB_OnCollisionExit2D { void OnCollisionExit2D(Collision2D collision); }
  public interface IMB_OnParticleTrigger { void OnParticleTrigger(); }
}
