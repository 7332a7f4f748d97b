using System;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.unity_serialization {
  /// <summary>One of two values that Unity can serialize; read it as an <see cref="Either{A,B}"/>.</summary>
  [Serializable]
  public abstract class UnityEither<A, B> {
    /// <summary>
    /// Starts on the A side, so a fresh value reads as Left.
    /// </summary>
    [SerializeField] bool _isA = true;
    [SerializeField] A _a;
    [SerializeField] B _b;

    protected abstract Description isADescription { get; }

    /// <summary>
    /// The unused side is still serialized but never read.
    /// </summary>
    public Either<A, B> value => _isA ? Either<A, B>.Left(_a) : Either<A, B>.Right(_b);
  }
}
