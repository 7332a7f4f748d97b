// Stand-in for com.beltelor.LORVARELLib.ResourceReference: typed loading from Resources, a missing asset as Left.
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.LORVARELLib.ResourceReference {
  public static class ResourceReference {
    public static Either<string, A> load<A>(PathStr path) where A : Object => loaded(path, Resources.Load<A>(path.path));

    public static Tpl<ResourceRequest, Future<Either<string, A>>> loadAsync<A>(PathStr path) where A : Object {
      var request = Resources.LoadAsync<A>(path.path);
      return F.t(request, Future<Either<string, A>>.async(p => request.completed += _ => p.complete(loaded(path, request.asset as A))));
    }

    static Either<string, A> loaded<A>(PathStr path, A a) where A : Object =>
      a ? new Either<string, A>(a) : new Either<string, A>($"No {typeof(A).Name} in Resources at '{path}'");
  }
}
