// Stand-in for UnityEngine.Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public enum Space { World, Self }

  public class Transform : Component, IEnumerable {
    internal readonly List<Transform> children = new List<Transform>();
    Transform _parent;
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    internal void takeOver(Transform old) {
      _parent = old._parent;
      if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
      children.AddRange(old.children);
      foreach (var c in children) c._parent = this;
      localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
    }

    public Transform parent { get { return _parent; } set { SetParent(value, true); } }
    public Transform root => _parent == null ? this : _parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform p) => SetParent(p, true);
    /// <summary>
    /// Nothing stops p from being this transform or one of its descendants, which Unity refuses as
    /// a parent.
    /// </summary>
    public void SetParent(Transform p, bool worldPositionStays) {
      Vector3 pos = position, scale = lossyScale;
      Quaternion rot = rotation;
      var wasActive = gameObject.activeInHierarchy;
      if (_parent != null) _parent.children.Remove(this);
      _parent = p;
      if (p != null) p.children.Add(this);
      if (worldPositionStays) {
        position = pos; rotation = rot;
        var ps = p == null ? Vector3.one : p.lossyScale;
        localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
      }
      var isActive = gameObject.activeInHierarchy;
      if (!wasActive && isActive) EngineLoop.activate(gameObject);
      else if (wasActive && !isActive) EngineLoop.deactivate(gameObject);
    }
    static float div(float a, float b) => b == 0 ? 0 : a / b;

    /// <summary>
    /// A root answers 0 and ignores reordering here; Unity reports and changes a root's place among
    /// its scene's root objects.
    /// </summary>
    public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
    public void SetSiblingIndex(int index) {
      if (_parent == null) return;
      _parent.children.Remove(this);
      _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
    }
    public void SetAsFirstSibling() => SetSiblingIndex(0);

    public Vector3 position {
      get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
      set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
    }
    public Quaternion rotation {
      get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
      set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
    public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p) {
      var v = localPosition + localRotation * Vector3.Scale(localScale, p);
      return _parent == null ? v : _parent.TransformPoint(v);
    }
    public Vector3 InverseTransformPoint(Vector3 p) {
      var v = _parent == null ? p : _parent.InverseTransformPoint(p);
      v = Quaternion.Inverse(localRotation) * (v - localPosition);
      return new Vector3(div(v.x, localScale.x), div(v.y, localScale.y), div(v.z, localScale.z));
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    public void Translate(Vector3 translation) => Translate(translation, Space.Self);
    public void Translate(Vector3 translation, Space relativeTo) =>
      position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
    public void Rotate(Vector3 eulers, Space relativeTo) {
      var q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = localRotation * q;
      else rotation = q * rotation;
    }
    public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
    public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
      var d = worldPosition - position;
      if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
    }
    public Matrix4x4 worldToLocalMatrix => Matrix4x4.TRS(position, rotation, lossyScale).inverse;
  }
}
