/*
 * Mirrors the current fuel in a block bar and shows the refill button only while fuel is below the
 * maximum.
 */
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using Assets.Code.Models;
using game_general.Utils.Behaviours;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Concurrent;
using DG.Tweening;
using UnityEngine;
using AdvancedInspector;

 namespace Assets.Code.Screens.ScreenElements {
  public class WorldFuel : MonoBehaviour, IAdvancedScreenElement {
    [SerializeField, NotNull] BlockBar bar;
    [SerializeField, NotNull] GameObject refillButton;

    public void initAdvanced(AdvancedGameModel model) {
      // The bar size is read once here; each later fuel value only changes how many blocks are
      // filled.
      bar.maxActions = (uint)model.maxFuel;

      model.currentFuel.subscribeWhileAlive(gameObject, f => {
        bar.activeActions = f;
        refillButton.SetActive(f < model.maxFuel);
      });
    }
  }
}
