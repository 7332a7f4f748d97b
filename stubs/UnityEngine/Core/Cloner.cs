// Stand-in for Unity's Instantiate: copies an object tree and the serialized field values of its components,
// pointing references inside the tree at the copies, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine {
  static class Cloner {
    const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Assembly engine = typeof(Object).Assembly;

    sealed class ByReference : IEqualityComparer<object> {
      public new bool Equals(object a, object b) => ReferenceEquals(a, b);
      public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }

    internal static Object instantiate(Object original, Transform parent, bool worldPositionStays) {
      var go = original as GameObject;
      var component = original as Component;
      if (go == null && component == null) return original.cloneObject();
      var source = go ?? component.gameObject;
      var map = new Dictionary<object, object>(new ByReference());
      var clone = cloneTree(source, map, true);
      clone.name = source.name + "(Clone)";
      foreach (var pair in map.ToArray()) {
        var c = pair.Key as Component;
        if (c != null) copyComponent(c, (Component) pair.Value, map);
      }
      clone.transform.SetParent(parent, worldPositionStays);
      clone.SetActive(source.activeSelf);
      return go != null ? clone : (Object) map[component];
    }

    static GameObject cloneTree(GameObject source, Dictionary<object, object> map, bool root) {
      var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
      clone.SetActive(!root && source.activeSelf);
      clone.layer = source.layer;
      clone.tag = source.tag;
      map[source] = clone;
      map[source.transform] = clone.transform;
      foreach (var c in source.components.Skip(1)) {
        var copy = (Component) Activator.CreateInstance(c.GetType(), true);
        copy.gameObject = clone;
        clone.components.Add(copy);
        var mb = copy as MonoBehaviour;
        if (mb != null) EngineLoop.behaviours.Add(mb);
        map[c] = copy;
      }
      foreach (var child in source.transform.children)
        cloneTree(child.gameObject, map, false).transform.SetParent(clone.transform, false);
      return clone;
    }

    static void copyComponent(Component source, Component target, Dictionary<object, object> map) {
      var behaviour = source as Behaviour;
      if (behaviour != null) ((Behaviour) target)._enabled = behaviour._enabled;
      for (var t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        foreach (var f in t.GetFields(declared)) {
          if (t == typeof(Transform) && (f.Name == "children" || f.Name == "_parent")) continue;
          if (isCopied(f)) f.SetValue(target, copy(f.GetValue(source), map));
        }
    }

    static bool isCopied(FieldInfo f) {
      if (f.IsInitOnly && f.DeclaringType.Assembly != engine) return false;
      if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
      return f.DeclaringType.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
    }

    static bool serializable(Type t) =>
      t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
      || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || t.IsSerializable || t.Assembly == engine;

    static object copy(object value, Dictionary<object, object> map) {
      if (value == null) return null;
      var type = value.GetType();
      if (type.IsPrimitive || type.IsEnum || value is string) return value;
      object mapped;
      if (map.TryGetValue(value, out mapped)) return mapped;
      if (value is Object) return value;
      // A field holding an object of a class without [Serializable] ends up pointing at the very
      // same object in the clone. Unity's serializer does not copy such a field, so the clone
      // keeps whatever its own initializer gives.
      if (value is Delegate || !serializable(type)) return value;
      var array = value as Array;
      if (array != null) {
        var a = Array.CreateInstance(type.GetElementType(), array.Length);
        map[value] = a;
        for (var i = 0; i < array.Length; i++) a.SetValue(copy(array.GetValue(i), map), i);
        return a;
      }
      var list = value as IList;
      if (list != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
        var l = (IList) Activator.CreateInstance(type);
        map[value] = l;
        foreach (var item in list) l.Add(copy(item, map));
        return l;
      }
      if (type.IsValueType && type.Assembly == engine) return value;
      var result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
        ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
      // An instance reached through two fields stays one shared copy here. Unity's serializer,
      // outside SerializeReference, gives each field its own separate copy.
      if (!type.IsValueType) map[value] = result;
      for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
        foreach (var f in t.GetFields(declared))
          if (isCopied(f) || (type.IsValueType && !f.IsNotSerialized)) f.SetValue(result, copy(f.GetValue(value), map));
      return result;
    }
  }
}
