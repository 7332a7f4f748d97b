// Stand-in for com.beltelor.LORVARELLib.Utilities.UnityRef: a reference to a Unity object that is let go when disposed.
using System;

namespace com.beltelor.LORVARELLib.Utilities {
  public class UnityRef<A> : IDisposable where A : UnityEngine.Object {
    public A reference { get; private set; }
    public UnityRef(A reference) { this.reference = reference; }
    public void Dispose() => reference = null;
  }

  public static class UnityRef {
    public static UnityRef<A> a<A>(A reference) where A : UnityEngine.Object => new UnityRef<A>(reference);
  }
}
