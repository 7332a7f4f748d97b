/*
 * Pairs the callbacks that run when a stage starts and when it finishes.
 */
using System;

namespace Assets.Code.Init {
  public struct StageReporting<A> {
    public Act<A> start;
    public Act<A> finish;

    public StageReporting(Act<A> start, Act<A> finish) {
      this.start = start;
      this.finish = finish;
    }
  }
}
