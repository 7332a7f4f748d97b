/*
 * Holds scene references for the place-and-trophy box and a serializable set of three trophies.
 * trophyByPlace maps places 1 to 3 to the first, second and third TrophyData and returns none for
 * any other place. denominator is the first-place trophy's multiplier. FormerlySerializedAs keeps
 * values that were saved under the older field names.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Functional;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.LevelFinish {
  public class WinningBoxRc : MonoBehaviour {
    [NotNull] public DOTweenAnimation placeTextAnimation, trophyAnimation;
    [NotNull] public Text placeText;
    [NotNull] public Image placeTrophy;

    [NotNull] public Image background;
    
    [SerializeField, FormerlySerializedAs("trophies")]
    Trophies _trophies;
    public Trophies trophies => _trophies;
    
    /// <summary>
    /// Always reads the first-place multiplier, whatever place was reached; with a first-place
    /// multiplier of 3 it returns 3.
    /// </summary>
    public int denominator => trophies.first.multiplier;

    /// <summary>
    /// Three trophy entries set in the inspector and read through getters only.
    /// </summary>
    [System.Serializable]
    public struct Trophies {
      [SerializeField] [FormerlySerializedAs("first")] TrophyData _first;
      [SerializeField] [FormerlySerializedAs("second")] TrophyData _second;
      [SerializeField] [FormerlySerializedAs("third")] TrophyData _third;

      public TrophyData first => _first;
      public TrophyData second => _second;
      public TrophyData third => _third;

      /// <summary>
      /// Places outside 1 to 3, such as 0 or 4, yield none, which callers must handle.
      /// </summary>
      public Option<TrophyData> trophyByPlace(FinishPlace place) {
        switch (place.place) {
          case 1:
            return _first.some();
          case 2:
            return _second.some();
          case 3:
            return _third.some();
          default:
            return F.none<TrophyData>();
        }
      }
    }

    /// <summary>
    /// Per-trophy data: the trophy sprite, the multiplier sprite and an integer multiplier, all set
    /// in the inspector.
    /// </summary>
    [System.Serializable]
    public struct TrophyData {
      [SerializeField][FormerlySerializedAs("trophySprite")][NotNull] Sprite _trophySprite;
      [SerializeField][FormerlySerializedAs("multiplierSprite")][NotNull] Sprite _multiplierSprite;
      [SerializeField][FormerlySerializedAs("multiplier")]int _multiplier;

      public Sprite trophySprite => _trophySprite;
      public Sprite multiplierSprite => _multiplierSprite;
      public int multiplier => _multiplier;
    }
  }
}
