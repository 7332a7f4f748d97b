// Stand-in for Unity's coroutine handles and yield instructions, resumed by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class YieldInstruction { }

  public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator routine;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    object waitingOn;
    int sinceFrame;
    float until;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner;
      this.routine = routine;
      stack.Push(routine);
    }

    internal void waitFor(object instruction) {
      waitingOn = instruction;
      sinceFrame = Time.frameCount;
      var seconds = instruction as WaitForSeconds;
      if (seconds != null) until = Time.time + seconds.seconds;
      var realtime = instruction as WaitForSecondsRealtime;
      if (realtime != null) until = Time.realtimeSinceStartup + realtime.seconds;
    }

    internal bool ready(EngineLoop.Wait phase) {
      if (waitingOn is WaitForFixedUpdate) return phase == EngineLoop.Wait.FixedUpdate;
      if (waitingOn is WaitForEndOfFrame) return phase == EngineLoop.Wait.EndOfFrame;
      if (phase != EngineLoop.Wait.Frame) return false;
      var other = waitingOn as Coroutine;
      if (other != null) return other.done;
      var op = waitingOn as AsyncOperation;
      if (op != null) return op.isDone;
      if (Time.frameCount <= sinceFrame) return false;
      if (waitingOn is WaitForSeconds) return Time.time >= until;
      if (waitingOn is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= until;
      return true;
    }
  }

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public class WaitForSecondsRealtime : YieldInstruction {
    internal float seconds;
    public WaitForSecondsRealtime(float time) { seconds = time; }
  }

  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public class AsyncOperation : YieldInstruction {
    internal Action onDone;
    public bool isDone { get; private set; }
    /// <summary>
    /// Progress jumps straight from 0 to 1 in this stub, while Unity reports fractions as the
    /// operation goes on.
    /// </summary>
    public float progress => isDone ? 1 : 0;
    public event Action<AsyncOperation> completed;

    internal void finish() {
      if (isDone) return;
      onDone?.Invoke();
      isDone = true;
      completed?.Invoke(this);
    }
  }
}
