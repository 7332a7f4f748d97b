/*
 * In Awake picks a random sprite from sprites, assigns it to the attached WindySprite and then
 * calls its regenerate(false) once the new sprite is set.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(WindySprite))]
  class RandomWindySprite : MonoBehaviour, IMB_Awake {
    [SerializeField] private Sprite[] sprites;

    public void Awake() {
      WindySprite windySprite = gameObject.GetComponent<WindySprite>();
      windySprite.sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];
      windySprite.regenerate(false);
    }
  }
}
