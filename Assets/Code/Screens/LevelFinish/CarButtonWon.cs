/*
 * Exposes the close, play and watch-ad click forwarders of a won-car button as read-only
 * properties, and shows a car skin by passing the model's prefab to the inherited setCar.
 */
using Assets.Code.Models;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.Components;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.LevelFinish {
  public class CarButtonWon : CarSpritesDisplay {
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old field names close and play;
    /// _watchAd has no former name.
    /// </summary>
    [SerializeField, NotNull, FormerlySerializedAs("close")]
    UIClickForwarder _close;

    [SerializeField, NotNull, FormerlySerializedAs("play")]
    UIClickForwarder _play;

    [SerializeField, NotNull]
    UIClickForwarder _watchAd;

    public UIClickForwarder close {
      get { return _close; }
    }

    public UIClickForwarder play {
      get { return _play; }
    }

    public UIClickForwarder watchAd {
      get { return _watchAd; }
    }

    public void setModel(CarsSkinModel model) {
      setCar(model.prefab, 20f);
    }
  }
}
