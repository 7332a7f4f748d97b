// Stand-in for the Advanced Inspector plug-in: the serializable types it ships (RangeFloat, UDictionary, ComponentMonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AdvancedInspector {
  [Serializable]
  public struct RangeFloat {
    public float min, max;
    public RangeFloat(float min, float max) { this.min = min; this.max = max; }
  }

  public abstract class ComponentMonoBehaviour : MonoBehaviour { }

  [Serializable]
  public class UDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
    [SerializeField] List<TKey> keys = new List<TKey>();
    [SerializeField] List<TValue> values = new List<TValue>();

    int indexOf(TKey key) => keys.IndexOf(key);

    public TValue this[TKey key] {
      get {
        var i = indexOf(key);
        if (i < 0) throw new KeyNotFoundException(key.ToString());
        return values[i];
      }
      set {
        var i = indexOf(key);
        if (i < 0) Add(key, value); else values[i] = value;
      }
    }
    public ICollection<TKey> Keys => keys.ToList();
    public ICollection<TValue> Values => values.ToList();
    public int Count => keys.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value) {
      if (indexOf(key) >= 0) throw new ArgumentException("An item with the same key has already been added: " + key);
      keys.Add(key);
      values.Add(value);
    }
    public bool ContainsKey(TKey key) => indexOf(key) >= 0;
    public bool Remove(TKey key) {
      var i = indexOf(key);
      if (i < 0) return false;
      keys.RemoveAt(i);
      values.RemoveAt(i);
      return true;
    }
    public bool TryGetValue(TKey key, out TValue value) {
      var i = indexOf(key);
      value = i < 0 ? default(TValue) : values[i];
      return i >= 0;
    }
    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
    public void Clear() { keys.Clear(); values.Clear(); }
    public bool Contains(KeyValuePair<TKey, TValue> item) {
      TValue v;
      return TryGetValue(item.Key, out v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
    }
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) => this.ToArray().CopyTo(array, index);
    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
      for (var i = 0; i < keys.Count; i++) yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
