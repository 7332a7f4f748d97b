/*
 * A level-select button. setWorld styles it from the world's binding and shows either the level
 * number or a lock, depending on whether the level can be played. onClick emits the button's level
 * id on each UI click, and it is only assigned in Awake.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  public class LevelButton : MonoBehaviour, IMB_Awake {
    [SerializeField] protected Text label;
    [SerializeField] protected Image lockImage;
    [SerializeField] protected Image background;

    public com.beltelor.LORVARELLib.Reactive.IObservable<Models.LevelId> onClick;
    
    Models.LevelId levelId;

    public void Awake() {
      // The lambda reads the field when a click happens, so each click reports the id that
      // setLevelId stored last.
      onClick = gameObject.uiClick().map(_ => levelId);
    }

    public void setLevelId(Models.LevelId levelId) {
      this.levelId = levelId;
      // The label shows a one-based number, so level id value 0 displays "1".
      label.text = (levelId.value + 1).ToString();
    }

    public virtual void setWorld(Models.WorldModel world, Models.LevelId levelId) {
      setLevelId(levelId);
      world.binding.levelNumberStyle.applyStyle(label);

      background.sprite = world.binding.levelButtonImage;
      // Uses the level-select lock icon when one is set, and the generic lock icon otherwise.
      lockImage.sprite = world.binding.lockIconLevelSelect  ? world.binding.lockIconLevelSelect : world.binding.lockIcon;

      var playLevel = world.canPlayLevel(levelId);
      label.gameObject.SetActive(playLevel);
      lockImage.gameObject.SetActive(!playLevel);
      foreach (var downScale in F.opt(gameObject.GetComponent<Utils.UIDownScale>()))
        downScale.enabled = playLevel;

      foreach (var sinusoidScale in F.opt(gameObject.GetComponent<Utils.SinusoidScale>())) {
        sinusoidScale.enabled = playLevel;
        // Staggers the pulse between buttons. For id 5: (5%4/4 + (5/4)/6) * -0.3 = (0.25 + 0.1667)
        // * -0.3 ≈ -0.125. Integer division gives each group of four an extra sixth.
        sinusoidScale.setTimeShift((levelId.value % 4 / 4f + (levelId.value / 4) / 6f) * -0.3f);
      }

      background.color = playLevel ? Color.white : Color.white.withAlpha(150f/256);
    }
  }
}
