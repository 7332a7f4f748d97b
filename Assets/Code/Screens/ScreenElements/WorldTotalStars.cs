/*
 * Shows the world's total star count as text, updated for each new value while the object is
 * alive.
 */
using com.beltelor.LORVARELLib.Extensions;
using Assets.Code.Models;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.ScreenElements {
  class WorldTotalStars : MonoBehaviour, IWorldBoundedScreenElement {
    public Text text;

    public void init(WorldModel world) {
      world.totalStars.subscribeWhileAlive(
        gameObject,
        num => text.text = num.ToString()
      );
    }
  }
}
