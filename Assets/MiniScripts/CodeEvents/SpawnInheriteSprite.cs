/*
 * When fired, instantiates toSpawn at the position transform, or at this object's pivot if none is
 * set, with no rotation. It can parent the copy under this object. It then copies this object's
 * sprite onto every active SpriteRenderer in the spawned hierarchy. Start caches the renderer, and
 * if there is none the copy is left with its own sprites.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.MiniScripts.CodeEvents
{
  [AddComponentMenu("")]
  internal class SpawnInheriteSprite : CodeEvent, IMB_Start
  {
    [SerializeField]
    [NotNull]
    private GameObject toSpawn;
    [SerializeField]
    private bool inObject;
    [SerializeField, Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
    private Transform position;
    private SpriteRenderer _sr;

    public void Start() => this._sr = this.gameObject.GetComponent<SpriteRenderer>();

    public override void onEvent()
    {
      // Rotation is always identity, whatever this object's rotation is.
      GameObject spawned = Object.Instantiate<GameObject>(this.toSpawn, this.position == null ? this.gameObject.transform.position : this.position.position, Quaternion.identity);
      if (this.inObject)
        spawned.transform.parent = this.gameObject.transform;
      // With no SpriteRenderer on this object, the spawned object keeps its prefab sprites.
      if (this._sr == null)
        return;
      // Includes the spawned root itself; inactive children are skipped.
      foreach (SpriteRenderer childRenderer in spawned.GetComponentsInChildren<SpriteRenderer>())
      {
        // The sprite is read at fire time, so it reflects any change made to this object's sprite
        // since Start.
        childRenderer.sprite = this._sr.sprite;
      }
    }
  }
}
