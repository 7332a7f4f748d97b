/*
 * Groups the winnings box's scene references (texts, the car button, the closed box, the
 * animations, the particles, the coin clicker and the free-coins popup) as public fields with no
 * behaviour; coinsToSpawn is a stored count with no logic here.
 */
using com.beltelor.LORVARELLib.Data;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.LevelFinish {
  public class WinningsBox : MonoBehaviour {
    [NotNull] public Text leftPileText;
    [NotNull] public Text rigthPileText;
    [NotNull] public CarButtonWon carButton;
    [NotNull] public GameObject boxClosed;

    [NotNull] public DOTweenAnimation boxPopAnimation;

    [NotNull] public ParticleSystem openingFlash, openingFlashBang, glitter;
    [NotNull] public CoinClicker coinsToClick;
    [NotNull] public FreeCoinsPopup freeCoinsPopup;

    public int coinsToSpawn;
  }
}
