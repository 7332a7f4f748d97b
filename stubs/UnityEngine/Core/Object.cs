// Stand-in for UnityEngine.Object: identity, names, destroyed-equals-null, Instantiate, Destroy and finding objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  /// <summary>
  /// Every object gets a new id from one shared counter, clones included; a destroyed object
  /// compares equal to null and converts to false, as in Unity.
  /// </summary>
  public class Object {
    static int lastId;
    int id = ++lastId;
    internal bool destroyed;
    string _name = "";

    public virtual string name { get { return _name; } set { _name = value; } }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => id;

    internal bool alive => !destroyed;
    static bool isNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

    public static bool operator ==(Object a, Object b) {
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return isNull(a) && isNull(b);
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !isNull(o);
    public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
    public override int GetHashCode() => id;
    public override string ToString() => $"{name} ({GetType().FullName})";

    internal virtual Object cloneObject() {
      var copy = (Object) MemberwiseClone();
      copy.id = ++lastId;
      copy.destroyed = false;
      copy._name = _name + "(Clone)";
      return copy;
    }

    public static T Instantiate<T>(T original) where T : Object => (T) Cloner.instantiate(original, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
      (T) Cloner.instantiate(original, parent, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      Instantiate(original, position, rotation, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
      var clone = Instantiate(original, parent, false);
      var t = transformOf(clone);
      if (t != null) { t.position = position; t.rotation = rotation; }
      return clone;
    }

    static Transform transformOf(Object o) {
      var go = o as GameObject;
      if (go != null) return go.transform;
      var c = o as Component;
      return c != null ? c.transform : null;
    }

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) {
      if (!isNull(obj)) EngineLoop.scheduleDestroy(obj, t);
    }
    public static void DestroyImmediate(Object obj) {
      if (!isNull(obj)) EngineLoop.destroyNow(obj);
    }
    public static void DontDestroyOnLoad(Object target) {
      var t = transformOf(target);
      if (t != null) t.root.gameObject.sceneName = SceneManagement.SceneManager.dontDestroyOnLoadName;
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => findAll(typeof(T)).Cast<T>().ToArray();

    static IEnumerable<Object> findAll(Type type) {
      foreach (var go in EngineLoop.gameObjects.ToArray()) {
        if (!go.alive || !go.activeInHierarchy) continue;
        if (type.IsInstanceOfType(go)) yield return go;
        foreach (var c in go.components.ToArray())
          if (c.alive && type.IsInstanceOfType(c)) yield return c;
      }
    }
  }

  [Flags]
  public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
