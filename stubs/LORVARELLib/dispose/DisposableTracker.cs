// Stand-in for com.beltelor.LORVARELLib.dispose: disposables kept together and disposed at once.
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.dispose {
  public class DisposableTracker : IDisposable {
    readonly List<IDisposable> tracked = new List<IDisposable>();

    public void track(IDisposable a) => tracked.Add(a);

    public void Dispose() {
      foreach (var a in tracked) a.Dispose();
      tracked.Clear();
    }
  }
}
