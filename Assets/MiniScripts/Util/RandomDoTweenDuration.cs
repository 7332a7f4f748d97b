/*
 * In Awake gives each listed DOTweenAnimation its own random duration between from and to, drawn
 * separately for each one.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class RandomDoTweenDuration : MonoBehaviour, IMB_Awake {
    [SerializeField, NotNull] private DOTweenAnimation[] animations;
    [SerializeField] private float from;
    [SerializeField] private float to;

    public void Awake() {
      foreach (var animation in animations)
        animation.duration = UnityEngine.Random.Range(from, to);
    }
  }
}
