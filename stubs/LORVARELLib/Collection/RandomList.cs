// Stand-in for com.beltelor.LORVARELLib.Collection.RandomList: a list that removes by swapping in its last element.
using System.Collections;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Collection {
  public class RandomList<A> : IEnumerable<A> {
    readonly List<A> list = new List<A>();

    public void Add(A a) => list.Add(a);

    public bool Remove(A a) {
      var idx = list.IndexOf(a);
      if (idx < 0) return false;
      list[idx] = list[list.Count - 1];
      list.RemoveAt(list.Count - 1);
      return true;
    }

    public List<A>.Enumerator GetEnumerator() => list.GetEnumerator();
    IEnumerator<A> IEnumerable<A>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
