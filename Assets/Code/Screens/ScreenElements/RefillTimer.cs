/*
 * Shows a countdown to the next fuel refill, redrawn once a second while enabled, and blank when
 * fuel is full.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using Assets.Code.Models;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using AdvancedInspector;

namespace Assets.Code.Screens.ScreenElements {
  class RefillTimer : MonoBehaviour, IAdvancedScreenElement, IMB_Start, IMB_OnEnable {
    public string prefix;
    public Text timer;

    AdvancedGameModel model;

    public void Start() {
      timer.text = "";
    }

    public void OnEnable() {
      ASync.EveryXSeconds(1, this, () => {
        tick();
        return true;
      });
    }

    public void initAdvanced(AdvancedGameModel model) {
      this.model = model;
    }

    void tick() {
      // Ticks that run before initAdvanced supplies the model do nothing.
      if (model == null) return;
      if (model.currentFuel.value < model.maxFuel) {
        timer.gameObject.SetActive(true);
        var timeTillRefill = model.timeTillRefill();
        // Only the minutes and seconds parts are shown, seconds padded to two digits: 3 minutes 7
        // seconds gives the prefix followed by 3:07.
        timer.text = $"{prefix}{timeTillRefill.Minutes}:{timeTillRefill.Seconds:D2}";
      } else {
        timer.text = "";
      }
    }
  }
}
