/*
 * Builds component trees by reflection. asset and scene make a root object and add the component.
 * fill then walks the serialized fields of that component and of its base classes outside the
 * engine, and gives each field that holds nothing a value from blank. blank picks the value by
 * field type: strings get the field's name, component and game object fields become children of
 * the owner or prefabs under the hidden holder, art gets shared placeholders, and plain
 * serializable classes are constructed and filled in turn. Each nested call raises depth, which
 * bounds chains of references that lead back to a type already being built. get and set reach
 * private fields through the same base-class walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Makes objects as the project's scene and prefab files would hold them (there are no such files here): a component
/// on its own game object, with every serialized reference it declares filled by a blank object of the field's type,
/// recursively; an option left unset holds nothing. Art is a blank placeholder. Values that matter are set by the caller
/// afterwards.
/// </summary>
public static class Prefabs {
  /// <summary>
  /// A type holding a field of its own type would recurse forever; past depth 8 fill returns its
  /// target untouched and blank gives null for anything that is not a list or array.
  /// </summary>
  const int maxDepth = 8;
  /// <summary>
  /// DeclaredOnly makes each GetFields call return one class's own fields, so the loops climb
  /// BaseType themselves; reflection on a derived type does not return a base class's private
  /// fields.
  /// </summary>
  const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
  /// <summary>
  /// Types from the engine's own assembly are never walked or built field by field here.
  /// </summary>
  static readonly Assembly engine = typeof(GameObject).Assembly;
  static GameObject holder;

  /// <summary>A prefab or asset: kept out of the scene, so it only comes alive when instantiated.</summary>
  public static T asset<T>(string name = null) where T : Component =>
    (T) make(typeof(T), name ?? typeof(T).Name, prefabHolder, 0);

  static Transform prefabHolder {
    get {
      // The overloaded bool of UnityEngine.Object means a destroyed holder is rebuilt, not only a
      // missing one.
      if (!holder) {
        holder = new GameObject("prefabs");
        // Kept inactive so objects parented under it stay inactive in the hierarchy.
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
      }
      return holder.transform;
    }
  }

  /// <summary>A scene object: built whole, then woken as a loaded scene is.</summary>
  public static T scene<T>(string name = null, Transform parent = null, Action<T> setUp = null) where T : Component {
    var root = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
    // The root stays inactive while add fills it and setUp runs, so it is complete before it is
    // activated at the end.
    root.SetActive(false);
    if (parent) root.transform.SetParent(parent, false);
    // Depth starts at 0 for the root component, so up to eight nested levels get filled.
    var component = (T) add(root, typeof(T), 0);
    setUp?.Invoke(component);
    root.SetActive(true);
    return component;
  }

  /// <summary>Reads a serialized field, private ones too, as the inspector shows it.</summary>
  public static object get(object target, string field) {
    // Starts at the runtime type and climbs toward object, so a private field declared in a base
    // class is found; the first class declaring the name wins.
    for (var t = target.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(field, fields);
      if (f != null) return f.GetValue(target);
    }
    throw new ArgumentException($"{target.GetType()} has no field {field}");
  }

  /// <summary>Sets a serialized field as the inspector would.</summary>
  public static void set(object target, string field, object value) {
    for (var t = target.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(field, fields);
      if (f != null) { f.SetValue(target, value); return; }
    }
    throw new ArgumentException($"{target.GetType()} has no field {field}");
  }

  /// <summary>
  /// fill is called with no owner, so every component or game object field of the asset becomes a
  /// prefab under the holder.
  /// </summary>
  public static T scriptable<T>() where T : ScriptableObject => (T) fill(ScriptableObject.CreateInstance(typeof(T)), null, 0);

  public static readonly Texture2D blankTexture = new Texture2D(4, 4);
  /// <summary>
  /// Each read makes a new Sprite over the one shared 4×4 texture, pivoted at its centre.
  /// </summary>
  public static Sprite blankSprite => Sprite.Create(blankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

  static Component make(Type type, string name, Transform parent, int depth) {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(parent, false);
    return add(go, type, depth);
  }

  static Component add(GameObject go, Type type, int depth) {
    // Reuses a component already on the object, such as the RectTransform the constructor adds,
    // instead of adding a second one.
    var component = go.GetComponent(type) ?? go.AddComponent(type);
    fill(component, component, depth);
    return component;
  }

  static object fill(object target, Component owner, int depth) {
    if (depth > maxDepth) return target;
    // The walk stops at the first engine type or at object, so the fields of MonoBehaviour and
    // Component themselves are never touched.
    for (var t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
      foreach (var f in t.GetFields(fields)) {
        // Follows Unity's serialization rules: fields that are readonly or [NonSerialized] are
        // skipped, and so are private fields without [SerializeField].
        if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
        // An option whose _isSome is false keeps its empty _value, so an unset option stays empty.
        if (f.Name == "_value" && t.GetField("_isSome", fields)?.GetValue(target) is false) continue;
        var current = f.GetValue(target);
        if (f.FieldType.IsValueType && f.FieldType.IsSerializable && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum
            && f.FieldType.Assembly != engine) {
          // GetValue hands back a boxed copy of the struct, so the filled copy has to be written
          // back with SetValue.
          f.SetValue(target, fill(current, owner, depth + 1));
          continue;
        }
        // A reference counts as set only if it is non-null and, for engine objects, not destroyed.
        if (current != null && !(current is UnityEngine.Object && !(UnityEngine.Object) current)) {
          // An existing serializable instance is descended into so that its own unset fields get
          // filled. Collections, strings included (string is IEnumerable), are left as they are.
          if (!f.FieldType.IsValueType && f.FieldType.IsSerializable && !(current is IEnumerable)) fill(current, owner, depth + 1);
          continue;
        }
        // The attribute is matched by class name only, so any attribute class named
        // NonEmptyAttribute counts.
        var nonEmpty = f.GetCustomAttributes(false).Any(a => a.GetType().Name == "NonEmptyAttribute");
        var value = blank(f.FieldType, f.Name, owner, depth + 1, nonEmpty);
        // When blank returns null (interfaces, delegates, engine types it does not know), the
        // field keeps its current value.
        if (value != null) f.SetValue(target, value);
      }
    return target;
  }

  static object blank(Type type, string name, Component owner, int depth, bool nonEmpty = false) {
    // An unset string holds its field name; a field called title holds "title".
    if (type == typeof(string)) return name;
    var isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
    if (type.IsArray || isList) {
      var elementType = isList ? type.GetGenericArguments()[0] : type.GetElementType();
      var elements = new ArrayList();
      // With NonEmpty, one element is added: a blank of the element type, or the type's default
      // when blank gives null, so a List<int> gets [0]. Without NonEmpty the collection stays
      // empty.
      var element = nonEmpty ? blank(elementType, name, owner, depth) ?? defaultOf(elementType) : null;
      if (element != null) elements.Add(element);
      if (type.IsArray) return elements.ToArray(elementType);
      var list = (IList) Activator.CreateInstance(type);
      foreach (var e in elements) list.Add(e);
      return list;
    }
    // An abstract component type is replaced by the first concrete subtype in order of full name,
    // taken from its own assembly and the game's.
    if (type.IsAbstract && typeof(Component).IsAssignableFrom(type)) type = concrete(type);
    if (type == null || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) || depth > maxDepth)
      return null;
    // Fields with no owner (inside ScriptableObjects) and fields whose names contain "prefab" in
    // any case, such as enemyPrefab, are built under the holder rather than as children.
    var asset = owner == null || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
    if (asset && typeof(Component).IsAssignableFrom(type)) return make(type, name, prefabHolder, depth);
    // make reuses the RectTransform already on the new object, and fill skips it as an engine
    // type, so this gives a bare game object.
    if (asset && type == typeof(GameObject)) return make(typeof(Transform), name, prefabHolder, depth).gameObject;
    if (type == typeof(GameObject)) {
      var go = child(owner, name).gameObject;
      // A game object whose name contains "button" gets an Image and a child named label with a
      // Text.
      if (name.IndexOf("button", StringComparison.OrdinalIgnoreCase) >= 0) {
        go.AddComponent<UnityEngine.UI.Image>();
        child(go.transform, "label").gameObject.AddComponent<UnityEngine.UI.Text>();
      }
      return go;
    }
    // A Transform field gets a new child, never the owner's own transform.
    if (type == typeof(Transform) || type == typeof(RectTransform)) return child(owner, name);
    // Any other component goes on a new child of the owner and is filled one level deeper.
    if (typeof(Component).IsAssignableFrom(type)) return add(child(owner, name).gameObject, type, depth);
    if (type == typeof(Sprite)) return blankSprite;
    if (type == typeof(Texture2D) || type == typeof(Texture)) return blankTexture;
    // 100 samples of one channel at 1000 Hz, so the clip lasts 0.1 seconds.
    if (type == typeof(AudioClip)) return AudioClip.Create(name, 100, 1, 1000, false);
    if (type == typeof(Material)) return new Material(Shader.Find("Sprites/Default"));
    if (typeof(ScriptableObject).IsAssignableFrom(type)) return fill(ScriptableObject.CreateInstance(type), null, depth);
    // Value types that get here, engine types and non-serializable classes are left at what they
    // hold.
    if (type.Assembly == engine || !type.IsSerializable || type.IsValueType) return null;
    var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
    // A parameterless constructor is used if there is one, even a private one. Without one,
    // GetUninitializedObject skips all constructors and field initializers, and fill then supplies
    // the fields.
    return fill(ctor == null ? RuntimeHelpers.GetUninitializedObject(type) : ctor.Invoke(null), owner, depth);
  }

  /// <summary>A kind the field's abstract type stands for, as the scene author would have picked one.</summary>
  static Type concrete(Type type) =>
    type.Assembly.GetTypes().Concat(typeof(Assets.Code.Main).Assembly.GetTypes())
      .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t))
      .OrderBy(t => t.FullName).FirstOrDefault();

  /// <summary>
  /// Reference types have no default instance, so for them an element stays null and is not added.
  /// </summary>
  static object defaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

  static Transform child(Component owner, string name) {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(owner.transform, false);
    return go.transform;
  }
}
