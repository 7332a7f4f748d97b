/*
 * Holds an integer in a reactive reference and runs the code events of each OnNumber entry whose
 * number equals the value it takes. Awake builds the reference from startingNumber and subscribes
 * one filter per entry, so changeNumber and addNumber only work after Awake has run.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  /* Allows you to call methods with a certain ID and fire off code events.
   * This is useful for referencing different NumericEvents from eachother.*/
  class NumericEvent : MonoBehaviour, IMB_Awake {
    [SerializeField] private int startingNumber;
    [SerializeField] private OnNumber[] onNumberEvents;

    [Serializable] private class OnNumber {
      [SerializeField] public int number;
      [SerializeField, CreateDerived] public CodeEvent[] codeEvents;
    }

    private IRxRef<int> _number;
    [Inspect, ReadOnly, Expandable(false)] public IRxVal<int> number => _number;

    public void Awake() {
      _number = RxRef.a(startingNumber);
      // Each iteration captures its own evt, so each subscription fires only its entry's events;
      // two entries with the same number both fire.
      foreach (var evt in onNumberEvents)
        _number.filter(number => number == evt.number)
          .subscribeWhileAlive(gameObject, _ => evt.codeEvents.invoke() );
    }

    public void changeNumber(int number) => _number.value = number;
    public void addNumber(int number) => _number.value += number;
  }
}
