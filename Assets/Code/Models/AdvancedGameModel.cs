/*
 * Keeps a persisted fuel counter capped at maxFuel and refills it one unit per fuelWait interval.
 * The constructor loads fuel and the last refill time from player prefs and starts the tick
 * coroutine. It also watches fuel changes so the refill clock restarts when fuel first drops below
 * full. The coroutine grants units while fuel is below the cap, advancing the stored refill time
 * by one interval for each unit.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class AdvancedGameModel {
    const string PREFIX = "advanced|";

    private readonly RxRef<int> _currentFuel;
    public IRxVal<int> currentFuel { get { return this._currentFuel; } }
    
    public readonly int maxFuel;

    public readonly GameType.DataForGameTypeAdvanced gameData;

    private readonly RxRef<DateTime> lastReFill;

    public readonly Duration fuelWait;

    public readonly bool freeRefills;

    public bool rewardFuelOnWin { get { return false; } }

    public AdvancedGameModel(
      Configuration.AdvancedSettings gameConfig, GameType.DataForGameTypeAdvanced gameData
    ) {
      this.gameData = gameData;
      
      this.maxFuel = gameConfig.maxFuel;
      this.fuelWait = gameConfig.fuelWait;
      this.freeRefills = gameConfig.freeRefills;

      _currentFuel = PrefVal.player.integer(PREFIX + "fuel", this.maxFuel).toRxRef();

      // A stored value above maxFuel is cut back to the cap before anything reads it.
      if (_currentFuel.value > this.maxFuel) {
        _currentFuel.value = this.maxFuel;
      }
      
      lastReFill = PrefVal.player.dateTime(
        PREFIX + "lastRefill", new DateTime(2000, 1, 1)
      ).toRxRef();
      
      com.beltelor.LORVARELLib.Concurrent.ASync.StartCoroutine(this.tick());

      // Only the change whose first element is maxFuel and second is maxFuel - 1 resets the clock,
      // so the first regained unit comes one full fuelWait after leaving full instead of at an old
      // refill time.
      this._currentFuel.changes().subscribe(t => {
        if (t._1 == this.maxFuel && t._2 == this.maxFuel - 1) {
          lastReFill.value = DateTime.Now;
        }
      });
    }



    private static readonly WaitForSeconds oneSecond = new WaitForSeconds(1f);

    IEnumerator tick() {
      while (true) {
        yield return oneSecond;

        while (_currentFuel.value < this.maxFuel) {
          // Worked: with fuelWait 300 s and 700 s elapsed, left is -400, so one unit is granted
          // and the clock moves 300 s; left is -100, so another is granted; left is 200, so it
          // stops.
          float leftWaitSeconds = this.fuelWait.seconds - Mathf.CeilToInt((float)(DateTime.Now - lastReFill.value).TotalSeconds);

          if (leftWaitSeconds <= 0f) {
            // you would want to go to time from previous reFill, so you cant cheat by going back with time
            // you will never receive more energy than you expected even if DateTime.Now suddenly jumps
            lastReFill.value += new TimeSpan(0, 0, (int) this.fuelWait.seconds);
            ++_currentFuel.value;
          }
          else {
            break;
          }
        }
      }
    }

    public void useFuel() {
      --_currentFuel.value;
    }

    public void gotFuel() {
      if (_currentFuel.value < maxFuel) {
        ++_currentFuel.value;
      }
    }

    public void fullRefill() {
      _currentFuel.value = this.maxFuel;
    }

    public TimeSpan timeTillRefill() {
      // This is negative when a refill is due but tick has not run yet; a 300 s wait with 120 s
      // elapsed gives 180 s.
      return new TimeSpan(0, 0, (int) this.fuelWait.seconds) - (DateTime.Now - lastReFill.value);
    }
  }
}
