/*
 * Cycles this object's SpriteRenderer through the sprites array, showing the next one each time
 * more than `seconds` of game time have passed and wrapping to the first after the last.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Textures.Props.Zombie_Race.miniScripts {
  [RequireComponent(typeof(SpriteRenderer))]
  class AnimateSprites : MonoBehaviour, IMB_Update, IMB_Awake {
    private SpriteRenderer sr;

    public Sprite[] sprites = null;
    public float seconds = 0.2f;

    float savedTime = 0;
    int ind = 0;

    public void Awake() {
      sr = gameObject.GetComponent<SpriteRenderer>();
    }

    public void Update() {
      if (sprites == null || sprites.Length == 0) return;

      // savedTime starts at 0, so the first sprite appears only after `seconds`; each later swap
      // waits at least `seconds`, rounded up to a frame.
      if (savedTime + seconds >= Time.time) return;
      if (ind == sprites.Length) ind = 0;
      savedTime = Time.time;

      sr.sprite = sprites[ind];
      ind++;
    }
  }
}
