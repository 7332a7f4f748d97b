/*
 * Combines every active multiplier into Unity's global time scale. Activating an instance adds it
 * to a static list and deactivating removes it. Each change recomputes Time.timeScale as the
 * product over the list.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Collection;
using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// Multiplies time scale by multiple sources.
  /// </summary>
  public class TimeScaleMultiplier {
    static readonly RandomList<TimeScaleMultiplier> list = new RandomList<TimeScaleMultiplier>();

    static void refresh() {
      var tsm = 1f;
      // With active multipliers 0.5 and 0.2 the scale becomes 0.1; with none active it returns to
      // 1.
      foreach (var timeScaleMultiplier in list) tsm *= timeScaleMultiplier._multiplier;
      Time.timeScale = tsm;
    }

    #region Instance

    bool _active;
    float _multiplier;

    public static TimeScaleMultiplier a(float multiplier, bool active = true) {
      var m = new TimeScaleMultiplier(multiplier);
      m.active = active;
      return m;
    }

    private TimeScaleMultiplier(float multiplier) {
      _multiplier = multiplier;
    }

    public bool active {
      get { return _active; }
      set {
        // Only a real change of state touches the list, so setting the same value twice adds no
        // duplicate entry.
        if (_active) {
          if (!value) {
            list.Remove(this);
            refresh();
          }
        }
        else {
          if (value) {
            list.Add(this);
            refresh();
          }
        }
        _active = value;
      }
    }

    public float multiplier {
      get { return _multiplier; }
      set {
        _multiplier = value;
        if (_active)
          refresh();
      }
    }
    #endregion
  }
}
