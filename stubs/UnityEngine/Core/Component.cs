// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the scripts' base classes, with coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class Component : Object {
    internal GameObject _gameObject;
    public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
    public Transform transform => _gameObject.transform;
    public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
    public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
    public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

    public T GetComponent<T>() => _gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
      results.Clear();
      results.AddRange(_gameObject.GetComponentsInChildren<T>(includeInactive));
    }
  }

  public class Behaviour : Component {
    internal bool _enabled = true;
    public bool enabled {
      get { return _enabled; }
      set {
        if (_enabled == value) return;
        _enabled = value;
        var mb = this as MonoBehaviour;
        if (mb != null && mb.awoken && gameObject.activeInHierarchy) {
          if (value) EngineLoop.enable(mb); else EngineLoop.disable(mb);
        }
      }
    }
    public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken, started, enableCalled;

    public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.startCoroutine(this, routine);
    public Coroutine StartCoroutine(string methodName) =>
      StartCoroutine((IEnumerator) EngineLoop.findMessage(GetType(), methodName).Invoke(this, new object[0]));
    /// <summary>
    /// Only the given handle is stopped. Unlike MonoBehaviour in Unity, this stub offers no
    /// StopCoroutine by name or by enumerator and no StopAllCoroutines.
    /// </summary>
    public void StopCoroutine(Coroutine routine) => EngineLoop.stopCoroutines(this, c => c == routine);
  }
}
