// Stand-in for the DOTween plug-in: tweens, tweeners and sequences, moved by DOTween's frame driver.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening {
  public delegate void TweenCallback();

  public abstract class Tween {
    internal object target;
    internal float duration, delay, elapsedDelay, position;
    internal int loops = 1;
    internal LoopType loopType;
    internal Ease ease = Ease.OutQuad;
    internal UpdateType updateType;
    internal bool independent, active = true, playing = true, backwards, autoKill = true, relative;
    internal bool startedUp, started, complete, delayDone;
    internal Sequence parent;
    internal TweenCallback onStart, onComplete;

    internal float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
    internal virtual void startup() { }
    internal abstract void render(float from, float to);

    internal void tick(float dt) {
      if (!playing) return;
      if (!delayDone) {
        elapsedDelay += dt;
        if (elapsedDelay < delay) return;
        dt = elapsedDelay - delay;
        delayDone = true;
      }
      goTo(backwards ? position - dt : position + dt, true);
    }

    internal void goTo(float to, bool update) {
      if (!startedUp) { startedUp = true; startup(); }
      if (update && !started) { started = true; onStart?.Invoke(); }
      var wasComplete = complete;
      seek(to);
      if (parent != null) {
        if (complete && !wasComplete) onComplete?.Invoke();
        return;
      }
      if (complete && !backwards) {
        playing = false;
        if (!wasComplete) {
          onComplete?.Invoke();
          if (autoKill) Kill();
        }
      }
      else if (backwards && position <= 0) playing = false;
    }

    internal void seek(float to) {
      var from = position;
      position = Math.Max(0, Math.Min(to, fullDuration));
      render(from, position);
      complete = position >= fullDuration;
    }

    internal void rewind() {
      if (!startedUp) { startedUp = true; startup(); }
      seek(0);
      elapsedDelay = 0;
      delayDone = delay <= 0;
    }

    public void Kill(bool complete = false) {
      if (!active || parent != null) return;
      if (complete) Complete();
      if (!active) return;
      active = playing = false;
      DOTween.tweens.Remove(this);
    }

    public void Complete() {
      if (!active || parent != null || loops < 0) return;
      backwards = false;
      delayDone = true;
      goTo(fullDuration, true);
    }

    public void Restart(bool includeDelay = true) {
      if (!active || parent != null) return;
      backwards = false;
      rewind();
      if (!includeDelay) delayDone = true;
      playing = true;
    }

    public void PlayBackwards() {
      backwards = true;
      this.Play();
    }

    public YieldInstruction WaitForCompletion() => DOTween.driver.StartCoroutine(waitForCompletion());

    IEnumerator waitForCompletion() {
      while (active && !complete) yield return null;
    }
  }

  public abstract class Tweener : Tween {
    internal abstract void from();
    internal abstract void changeStart(object value);

    /// <summary>
    /// Unlike DOTween, which also rewinds the tween and takes an optional new duration, this stub
    /// only replaces the start value.
    /// </summary>
    public Tweener ChangeStartValue(object newStartValue) {
      changeStart(newStartValue);
      return this;
    }

    internal float easedAt(float to) {
      if (duration <= 0) return 1;
      var loop = (int) (to / duration);
      var pos = to - loop * duration;
      if (pos <= 0 && loop > 0) { loop--; pos = duration; }
      var t = pos / duration;
      if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
      return Easing.eval(ease, t);
    }
  }

  public sealed class Sequence : Tween {
    struct Item {
      public float at;
      public Tween tween;
      public TweenCallback callback;
    }

    readonly List<Item> items = new List<Item>();
    bool startCallbacksFired;

    public Sequence Append(Tween t) => Insert(duration, t);

    public Sequence Insert(float atPosition, Tween t) {
      DOTween.tweens.Remove(t);
      atPosition += t.delay;
      t.parent = this;
      t.autoKill = false;
      t.delay = 0;
      t.delayDone = true;
      if (t.loops < 0) t.loops = 1;
      items.Add(new Item { at = atPosition, tween = t });
      duration = Math.Max(duration, atPosition + t.fullDuration);
      return this;
    }

    public Sequence AppendInterval(float interval) {
      duration += interval;
      return this;
    }

    public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

    public Sequence InsertCallback(float atPosition, TweenCallback callback) {
      items.Add(new Item { at = atPosition, callback = callback });
      duration = Math.Max(duration, atPosition);
      return this;
    }

    public Sequence PrependCallback(TweenCallback callback) {
      items.Insert(0, new Item { callback = callback });
      return this;
    }

    void split(float full, out int loop, out float pos) {
      loop = duration <= 0 ? 0 : (int) (full / duration);
      pos = full - loop * duration;
      if (pos <= 0 && loop > 0) { loop--; pos = duration; }
    }

    internal override void render(float from, float to) {
      int lf, lt;
      float pf, pt;
      split(from, out lf, out pf);
      split(to, out lt, out pt);
      if (to < from) { back(pf, lf == lt ? pt : 0); return; }
      for (var l = lf; l <= lt; l++) {
        if (l > lf) back(duration, 0);
        forward(l == lf ? pf : 0, l == lt ? pt : duration);
      }
    }

    void forward(float a, float b) {
      var includeStart = !startCallbacksFired;
      startCallbacksFired = true;
      foreach (var item in items.ToArray()) {
        if (item.callback != null) {
          if ((item.at > a || includeStart && item.at == a) && item.at <= b) item.callback();
          continue;
        }
        var t = item.tween;
        if (item.at > b || item.at + t.fullDuration < a) continue;
        t.goTo(Math.Min(b - item.at, t.fullDuration), true);
      }
    }

    void back(float a, float b) {
      if (b <= 0) startCallbacksFired = false;
      for (var i = items.Count - 1; i >= 0; i--) {
        var item = items[i];
        if (item.tween == null || !item.tween.startedUp || item.at > a) continue;
        item.tween.seek(b - item.at);
      }
    }
  }
}

namespace DG.Tweening.Core {
  public delegate T DOGetter<out T>();
  public delegate void DOSetter<in T>(T pNewValue);

  public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct {
    public TPlugOptions plugOptions;
    internal DOGetter<T1> getter;
    internal DOSetter<T1> setter;
    internal T1 startValue;
    internal T2 endValue;
    internal Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> evaluate;
    internal Func<T1, T2, T2> addRelative;

    internal override void startup() {
      startValue = getter();
      if (relative && addRelative != null) endValue = addRelative(startValue, endValue);
    }

    internal override void render(float from, float to) => setter(evaluate(this, easedAt(to)));

    internal override void from() {
      var current = getter();
      startValue = (T1) (object) endValue;
      endValue = (T2) (object) current;
      startedUp = true;
      setter(evaluate(this, 0));
    }

    internal override void changeStart(object value) {
      startValue = (T1) value;
      startedUp = true;
    }
  }
}
