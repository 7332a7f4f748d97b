using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Makes objects as the project's scene and prefab files would hold them (there are no such files here): a component
/// on its own game object, with every serialized reference it declares filled by a blank object of the field's type,
/// recursively; an option left unset holds nothing. Art is a blank placeholder. Values that matter are set by the caller
/// afterwards.
/// </summary>
public static class Prefabs {
  const int maxDepth = 8;
  const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
  static readonly Assembly engine = typeof(GameObject).Assembly;
  static GameObject holder;

  /// <summary>A prefab or asset: kept out of the scene, so it only comes alive when instantiated.</summary>
  public static T asset<T>(string name = null) where T : Component {
    if (!holder) {
      holder = new GameObject("prefabs");
      holder.SetActive(false);
      UnityEngine.Object.DontDestroyOnLoad(holder);
    }
    return (T) make(typeof(T), name ?? typeof(T).Name, holder.transform, 0);
  }

  /// <summary>A scene object: built whole, then woken as a loaded scene is.</summary>
  public static T scene<T>(string name = null, Transform parent = null) where T : Component {
    var root = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
    root.SetActive(false);
    if (parent) root.transform.SetParent(parent, false);
    var component = (T) add(root, typeof(T), 0);
    root.SetActive(true);
    return component;
  }

  public static T scriptable<T>() where T : ScriptableObject => (T) fill(ScriptableObject.CreateInstance(typeof(T)), null, 0);

  public static readonly Texture2D blankTexture = new Texture2D(4, 4);
  public static Sprite blankSprite => Sprite.Create(blankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

  static Component make(Type type, string name, Transform parent, int depth) {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(parent, false);
    return add(go, type, depth);
  }

  static Component add(GameObject go, Type type, int depth) {
    var component = go.GetComponent(type) ?? go.AddComponent(type);
    fill(component, component, depth);
    return component;
  }

  static object fill(object target, Component owner, int depth) {
    if (depth > maxDepth) return target;
    for (var t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
      foreach (var f in t.GetFields(fields)) {
        if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
        if (f.Name == "_value" && t.GetField("_isSome", fields)?.GetValue(target) is false) continue;
        var current = f.GetValue(target);
        if (current != null && !(current is UnityEngine.Object && !(UnityEngine.Object) current)) {
          if (!f.FieldType.IsValueType && f.FieldType.IsSerializable && !(current is IEnumerable)) fill(current, owner, depth + 1);
          continue;
        }
        var value = blank(f.FieldType, f.Name, owner, depth + 1);
        if (value != null) f.SetValue(target, value);
      }
    return target;
  }

  static object blank(Type type, string name, Component owner, int depth) {
    if (type == typeof(string)) return name;
    if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
    if (type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) || depth > maxDepth) return null;
    if (owner == null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
    if (type == typeof(GameObject)) return child(owner, name).gameObject;
    if (type == typeof(Transform) || type == typeof(RectTransform)) return child(owner, name);
    if (typeof(Component).IsAssignableFrom(type)) return add(child(owner, name).gameObject, type, depth);
    if (type == typeof(Sprite)) return blankSprite;
    if (type == typeof(Texture2D) || type == typeof(Texture)) return blankTexture;
    if (type == typeof(AudioClip)) return AudioClip.Create(name, 100, 1, 1000, false);
    if (type == typeof(Material)) return new Material(Shader.Find("Sprites/Default"));
    if (typeof(ScriptableObject).IsAssignableFrom(type)) return fill(ScriptableObject.CreateInstance(type), null, depth);
    if (type.Assembly == engine || !type.IsSerializable || type.IsValueType) return null;
    var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
    return ctor == null ? null : fill(ctor.Invoke(null), owner, depth);
  }

  static Transform child(Component owner, string name) {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(owner.transform, false);
    return go.transform;
  }
}
