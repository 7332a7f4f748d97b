// Stand-in for UnityEngine.GameObject: the component list, active state and lookups of the object model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal string sceneName;
    bool _activeSelf = true;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, new Type[0]) { }
    public GameObject(string name, params Type[] components) {
      this.name = name;
      sceneName = SceneManagement.SceneManager.sceneForNewObjects;
      var rect = components.Contains(typeof(RectTransform));
      var t = rect ? new RectTransform() : new Transform();
      t.gameObject = this;
      this.components.Add(t);
      EngineLoop.gameObjects.Add(this);
      foreach (var c in components) if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
    }

    public Transform transform => (Transform) components[0];
    public GameObject gameObject => this;
    /// <summary>
    /// Any int is stored; Unity accepts only layers 0 to 31 and logs an error for any other value.
    /// </summary>
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    /// <summary>
    /// Compares strings only; Unity also reports an error when the tag is not defined in the
    /// project.
    /// </summary>
    public bool CompareTag(string tag) => this.tag == tag;
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy {
      get {
        if (!_activeSelf) return false;
        var parent = transform.parent;
        return parent == null || parent.gameObject.activeInHierarchy;
      }
    }

    public void SetActive(bool value) {
      if (_activeSelf == value) return;
      var was = activeInHierarchy;
      _activeSelf = value;
      var now = activeInHierarchy;
      if (!was && now) EngineLoop.activate(this);
      else if (was && !now) EngineLoop.deactivate(this);
    }

    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));
    public Component AddComponent(Type type) {
      foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        foreach (var t in new[] { req.m_Type0, req.m_Type1 })
          if (t != null && GetComponent(t) == null) AddComponent(t);
      if (type == typeof(RectTransform)) return replaceTransform();
      var c = (Component) Activator.CreateInstance(type, true);
      c.gameObject = this;
      components.Add(c);
      var mb = c as MonoBehaviour;
      if (mb != null) {
        EngineLoop.behaviours.Add(mb);
        if (activeInHierarchy) EngineLoop.awakeAndEnable(mb);
      }
      return c;
    }

    RectTransform replaceTransform() {
      var old = transform;
      var rect = old as RectTransform;
      if (rect != null) return rect;
      rect = new RectTransform { gameObject = this };
      rect.takeOver(old);
      components[0] = rect;
      old.destroyed = true;
      return rect;
    }

    public T GetComponent<T>() {
      foreach (var c in components) if (c.alive && c is T) return (T) (object) c;
      return default(T);
    }
    public Component GetComponent(Type type) => components.FirstOrDefault(c => c.alive && type.IsInstanceOfType(c));
    public T[] GetComponents<T>() => components.Where(c => c.alive).OfType<T>().ToArray();

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) {
      var result = new List<T>();
      collectInChildren(includeInactive, result);
      return result.ToArray();
    }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
      results.Clear();
      collectInChildren(includeInactive, results);
    }
    void collectInChildren<T>(bool includeInactive, List<T> result) {
      if (!includeInactive && !activeInHierarchy) return;
      result.AddRange(GetComponents<T>());
      foreach (var child in transform.children) child.gameObject.collectInChildren(includeInactive, result);
    }

    public T GetComponentInParent<T>() {
      for (var t = transform; t != null; t = t.parent)
        if (t.gameObject.activeInHierarchy) {
          var c = t.gameObject.GetComponent<T>();
          if (c != null) return c;
        }
      return default(T);
    }

    public static GameObject Find(string name) {
      var parts = name.TrimStart('/').Split('/');
      return EngineLoop.gameObjects.FirstOrDefault(go => go.alive && go.activeInHierarchy && matches(go.transform, parts, name.StartsWith("/")));
    }

    static bool matches(Transform t, string[] path, bool fromRoot) {
      for (var i = path.Length - 1; i >= 0; i--, t = t.parent)
        if (t == null || t.name != path[i]) return false;
      return !fromRoot || t == null;
    }
  }
}
