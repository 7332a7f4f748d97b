/*
 * Tracks an integer health value that AddHealth raises or lowers, ignoring calls that arrive
 * within delayBetweenHits seconds of the last accepted one. Each accepted call updates curHp, runs
 * threshold, hit and death events, then sets the x scale of the health bar from curHp over maxHp,
 * so 50 of 100 gives 0.5. Start fills curHp to maxHp; calls made before Start work from zero.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  /* Use the method for adding and removing health in code events.
   * Can activate different code events when theres remaining amount of health */
  public class ObjectHealthManager : MonoBehaviour, IMB_Start {
    [SerializeField] private int maxHp;
    [SerializeField] private float delayBetweenHits;
    [SerializeField] private UnityOptionTransform healthBar;

    [Serializable] private class AtHealth {
      [SerializeField, CreateDerived] public CodeEvent[] evt;
      public int atHealth;
      public bool onlyOnce;
      [HideInInspector] public bool invoked;
    }
    
    [SerializeField, CreateDerived] private CodeEvent[] onHit;
    [SerializeField, CreateDerived] private CodeEvent[] onDeath;
    [SerializeField] private AtHealth[] atHealthEvents;
    private int curHp;
    private float savedTime;

    public void Start() {
      curHp = maxHp;
    }

    /* Use "-" before amount to take damage. */
    public void AddHealth(int hpToAdd) {
      if (hitTimer()) return;
      
      savedTime = Time.time;
      curHp = curHp + hpToAdd;

      foreach (var data in atHealthEvents) {
        // An entry fires on every accepted call while curHp is at or below atHealth, healing
        // included; onlyOnce entries stop after their first run.
        if (data.onlyOnce && data.invoked) continue;
        if (curHp > data.atHealth) continue;
        data.invoked = true;
        data.evt?.invoke();
      }

      if (hpToAdd < 0 && curHp > 0)
        onHit?.invoke();
      // Death fires only on the call that crosses from above zero to zero or below: with curHp 5
      // and hpToAdd -7, curHp becomes -2, and -2 - (-7) = 5 > 0.
      if (!(curHp > 0) && curHp - hpToAdd > 0)
        onDeath?.invoke();

      foreach (var barTransform in healthBar.value)
        barTransform.localScale = 
          new Vector3(MathUtils.remap(curHp, 0, maxHp, 0f, 1f),
            barTransform.localScale.y, barTransform.localScale.z);
    }

    bool hitTimer() {
      return savedTime + delayBetweenHits > Time.time;
    }
  }
}
