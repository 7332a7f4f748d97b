/*
 * Lets Unity serialize optional values. A flag field and a value field together make up the
 * option. value turns them into an Option and returns None whenever the flag is off, even if the
 * value field is filled. Each subclass closes the generic type so that it can be used as a
 * serialized field.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.unity_serialization {
  /// <summary>An optional value that Unity can serialize; read it as an <see cref="Option{A}"/>.</summary>
  [Serializable]
  public class UnityOption<A> {
    /// <summary>
    /// Defaults to false, so a newly created option reads as None.
    /// </summary>
    [SerializeField] bool _isSome;
    [SerializeField] A _value;

    public bool isSome => _isSome;
    public Option<A> value => _isSome ? F.some(_value) : F.none<A>();
  }

  [Serializable] public class UnityOptionInt : UnityOption<int> { }
  [Serializable] public class UnityOptionFloat : UnityOption<float> { }
  [Serializable] public class UnityOptionUIntArray : UnityOption<uint[]> { }
  [Serializable] public class UnityOptionVector2 : UnityOption<Vector2> { }
  [Serializable] public class UnityOptionGameObject : UnityOption<GameObject> { }
  [Serializable] public class UnityOptionTransform : UnityOption<Transform> { }
  [Serializable] public class UnityOptionRigidbody2D : UnityOption<Rigidbody2D> { }
  [Serializable] public class UnityOptionAudioClip : UnityOption<AudioClip> { }
  [Serializable] public class UnityOptionText : UnityOption<UnityEngine.UI.Text> { }
  [Serializable] public class UnityOptionGraphicStyle : UnityOption<com.beltelor.LORVARELLib.Utilities.GraphicStyle> { }
}
