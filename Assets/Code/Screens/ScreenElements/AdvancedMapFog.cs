/*
 * Shows or hides fog blocks on a map according to how many levels the world has completed, and
 * sizes the scroll content to match.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using Assets.Code.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  class AdvancedMapFog : MonoBehaviour, IWorldBoundedScreenElement {
    public FogBlockData[] blockDatas;
    public RectTransform scrollContent;

    [Serializable]
    internal class FogBlockData {
      public GameObject go;
      public int minLevel;
      public int maxLevel;
      public int scrollWidth;
    }

    public void init(WorldModel world) {
      world.levelsCompleted.subscribeWhileAlive(
        gameObject,
        level => {
          foreach (var data in blockDatas) {
            // Both bounds are inclusive, so at level 5 a block spanning 5 to 9 is enabled. When
            // several blocks match, the last matching one in the array sets the scroll width; when
            // none match, the width stays as it was.
            var enabled = level >= data.minLevel && level <= data.maxLevel;

            if (data.go) data.go.SetActive(enabled);

            if (enabled) {
              scrollContent.sizeDelta = new Vector2(data.scrollWidth, scrollContent.sizeDelta.y);
            }
          }
        }
      );
    }
  }
}
