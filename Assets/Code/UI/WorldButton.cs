/*
 * Shows one world's button: an index label, and a background, lock icon and play icon, all taken
 * from the world's binding. Clicks come from the object's UI click stream.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI {
  public class WorldButton : MonoBehaviour {
    [SerializeField, NotNull] Text label;
    [SerializeField, NotNull] Image background, lockImage, playImage;

    public IObservable<Unit> onClick => gameObject.uiClick();

    public void setIndex(int index) => label.text = index.ToString();

    public void setWorld(WorldModel world) {
      // Either flag counts as unlocked.
      var unlocked = world.isUnlocked || world.isUnlockedTimed;
      world.binding.worldButtonTextStyle.applyStyle(label);
      background.sprite = world.binding.worldButton;
      // Locked worlds are tinted with the binding's lock effect colour.
      background.color = unlocked ? Color.white : world.binding.worldButtonLockEffectColor;
      lockImage.sprite = world.binding.lockIcon;
      // Exactly one of the lock and play icons is shown.
      lockImage.gameObject.SetActive(!unlocked);
      playImage.sprite = world.binding.worldSelectPlayIcon;
      playImage.gameObject.SetActive(unlocked);
    }
  }
}
