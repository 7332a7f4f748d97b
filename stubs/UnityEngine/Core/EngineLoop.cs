// Stand-in for the Unity player loop: lifecycle messages, the frame (FixedUpdate/Update/LateUpdate/OnWillRenderObject), coroutines and destruction.
// The player and the tests drive it: frame(), frames(n), runFor(seconds), reset().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class EngineLoop {
    internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
    static readonly List<Object> pendingDestroys = new List<Object>();
    static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
    static float fixedAccumulator;

    /// <summary>When true (tests) an exception in a script stops the frame; when false it is logged, as Unity does.</summary>
    public static bool rethrow = true;
    public static event Action beforeFrame;

    public static void frames(int count, float deltaTime = 1f / 60) {
      for (var i = 0; i < count; i++) frame(deltaTime);
    }

    public static void runFor(float seconds, float deltaTime = 1f / 60) {
      var end = Time.unscaledTime + seconds - deltaTime / 2;
      while (Time.unscaledTime < end) frame(deltaTime);
    }

    public static void frame(float deltaTime = 1f / 60) {
      beforeFrame?.Invoke();
      Time.advance(deltaTime);
      runStarts();
      fixedAccumulator += Time.deltaTime;
      while (fixedAccumulator >= Time.fixedDeltaTime) {
        fixedAccumulator -= Time.fixedDeltaTime;
        Time.inFixedStep = true;
        Time.fixedTime += Time.fixedDeltaTime;
        try {
          broadcast("FixedUpdate");
          resumeCoroutines(Wait.FixedUpdate);
        }
        finally { Time.inFixedStep = false; }
      }
      runStarts();
      broadcast("Update");
      resumeCoroutines(Wait.Frame);
      broadcast("LateUpdate");
      render();
      resumeCoroutines(Wait.EndOfFrame);
      var due = delayedDestroys.Where(kv => kv.Key <= Time.time).ToArray();
      foreach (var kv in due) { delayedDestroys.Remove(kv); pendingDestroys.Add(kv.Value); }
      while (pendingDestroys.Count > 0) {
        var o = pendingDestroys[0];
        pendingDestroys.RemoveAt(0);
        if (o.alive) destroyNow(o);
      }
    }

    /// <summary>Destroys every object and forgets all state: a fresh player for the next test.</summary>
    public static void reset() {
      foreach (var go in gameObjects.ToArray()) if (go.alive && go.transform.parent == null) destroyNow(go);
      gameObjects.Clear(); behaviours.Clear(); pendingStarts.Clear(); coroutines.Clear();
      delayedDestroys.Clear(); pendingDestroys.Clear();
      fixedAccumulator = 0;
      Time.reset();
      Input.reset();
      SceneManagement.SceneManager.reset();
    }

    static void broadcast(string message) {
      foreach (var mb in behaviours.ToArray())
        if (mb.alive && mb.started && mb.enableCalled) send(mb, message);
    }

    /// <summary>
    /// OnWillRenderObject is sent once per frame whenever any renderer on the object is enabled.
    /// There is no camera or visibility check, unlike Unity, which calls it for each camera that
    /// sees the object.
    /// </summary>
    static void render() {
      foreach (var mb in behaviours.ToArray())
        if (mb.alive && mb.started && mb.enableCalled && findMessage(mb.GetType(), "OnWillRenderObject") != null
            && mb.GetComponents<Renderer>().Any(r => r.enabled))
          send(mb, "OnWillRenderObject");
    }

    static void runStarts() {
      while (pendingStarts.Count > 0) {
        var batch = pendingStarts.ToArray();
        pendingStarts.Clear();
        foreach (var mb in batch)
          if (mb.alive && mb.enableCalled && !mb.started) { mb.started = true; send(mb, "Start"); }
      }
    }

    internal static MethodInfo findMessage(Type type, string name) {
      var key = type.FullName + ":" + name;
      MethodInfo method;
      if (messages.TryGetValue(key, out method)) return method;
      for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
      messages[key] = method;
      return method;
    }

    /// <summary>Delivers a message by name, as Unity does (e.g. "OnTriggerEnter2D" with the other collider).</summary>
    public static void send(MonoBehaviour mb, string message, object arg = null) {
      var method = findMessage(mb.GetType(), message);
      if (method == null) return;
      var args = method.GetParameters().Length == 0 ? new object[0] : new[] { arg };
      object result;
      try { result = method.Invoke(mb, args); }
      catch (TargetInvocationException e) {
        if (rethrow) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        Debug.LogException(e.InnerException);
        return;
      }
      var routine = result as IEnumerator;
      if (routine != null) startCoroutine(mb, routine);
    }

    /// <summary>Sends a message to every script on the object, enabled or not, as the physics engine does for contacts.</summary>
    public static void send(GameObject go, string message, object arg = null) {
      foreach (var mb in go.GetComponents<MonoBehaviour>()) send(mb, message, arg);
    }

    internal static void awakeAndEnable(MonoBehaviour mb) {
      if (!mb.awoken) { mb.awoken = true; send(mb, "Awake"); }
      if (mb.alive && mb._enabled && !mb.enableCalled && mb.gameObject.activeInHierarchy) enable(mb);
    }

    internal static void enable(MonoBehaviour mb) {
      mb.enableCalled = true;
      if (!mb.started) pendingStarts.Add(mb);
      send(mb, "OnEnable");
    }

    internal static void disable(MonoBehaviour mb) {
      if (!mb.enableCalled) return;
      mb.enableCalled = false;
      send(mb, "OnDisable");
    }

    internal static void activate(GameObject go) {
      foreach (var c in go.components.ToArray()) {
        var mb = c as MonoBehaviour;
        if (mb != null && mb.alive && go.activeInHierarchy) awakeAndEnable(mb);
      }
      foreach (var child in go.transform.children.ToArray())
        if (child.gameObject.activeSelf && go.activeInHierarchy) activate(child.gameObject);
    }

    internal static void deactivate(GameObject go) {
      foreach (var c in go.components.ToArray()) {
        var mb = c as MonoBehaviour;
        if (mb == null) continue;
        disable(mb);
        stopCoroutines(mb, _ => true);
      }
      foreach (var child in go.transform.children.ToArray())
        if (child.gameObject.activeSelf) deactivate(child.gameObject);
    }

    internal static void scheduleDestroy(Object o, float t) {
      if (t > 0) delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, o));
      else if (!pendingDestroys.Contains(o)) pendingDestroys.Add(o);
    }

    internal static void destroyNow(Object o) {
      var go = o as GameObject;
      if (go != null) {
        if (go.activeInHierarchy) deactivate(go);
        destroyTree(go);
        var parent = go.transform.parent;
        if (parent != null) parent.children.Remove(go.transform);
        return;
      }
      var c = o as Component;
      // Destroying a Transform is silently ignored in this stub; Unity also refuses it but logs an
      // error.
      if (c is Transform) return;
      if (c != null) {
        destroyComponent(c);
        c.gameObject.components.Remove(c);
        return;
      }
      o.destroyed = true;
    }

    static void destroyTree(GameObject go) {
      foreach (var child in go.transform.children.ToArray()) destroyTree(child.gameObject);
      var components = go.components.ToArray();
      foreach (var c in components) destroyComponent(c, false);
      foreach (var c in components) c.destroyed = true;
      go.destroyed = true;
      gameObjects.Remove(go);
    }

    /// <summary>With the whole object going, every OnDestroy still finds the object's other components, as in Unity.</summary>
    static void destroyComponent(Component c, bool now = true) {
      var mb = c as MonoBehaviour;
      if (mb != null) {
        disable(mb);
        stopCoroutines(mb, _ => true);
        if (mb.awoken) send(mb, "OnDestroy");
        behaviours.Remove(mb);
      }
      if (now) c.destroyed = true;
    }

    internal enum Wait { Frame, FixedUpdate, EndOfFrame }

    internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine) {
      if (!owner.gameObject.activeInHierarchy) {
        Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
        return null;
      }
      var c = new Coroutine(owner, routine);
      coroutines.Add(c);
      step(c);
      return c;
    }

    internal static void stopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
      foreach (var c in coroutines.ToArray())
        if (c.owner == owner && which(c)) { c.done = true; coroutines.Remove(c); }
    }

    static void resumeCoroutines(Wait phase) {
      foreach (var c in coroutines.ToArray())
        if (!c.done && c.ready(phase)) step(c);
    }

    static void step(Coroutine c) {
      while (true) {
        var top = c.stack.Peek();
        bool moved;
        try { moved = top.MoveNext(); }
        catch (Exception e) {
          c.done = true;
          coroutines.Remove(c);
          if (rethrow) throw;
          Debug.LogException(e);
          return;
        }
        if (!moved) {
          c.stack.Pop();
          if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
          continue;
        }
        var nested = top.Current as IEnumerator;
        if (nested != null) { c.stack.Push(nested); continue; }
        c.waitFor(top.Current);
        return;
      }
    }
  }
}
