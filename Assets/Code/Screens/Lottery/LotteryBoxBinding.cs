/*
 * Holds the scene references for one lottery box: its tweens, particle effects, spinning shine,
 * box object and car button, plus the opened flag that LotteryScreen sets and resets.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.Lottery {
  public class LotteryBoxBinding : MonoBehaviour {
    public DOTweenAnimation boxDoTween;
    public DOTweenAnimation boxShake;
    public ParticleSystem openingFlash;
    public ParticleSystem openingFlashBang;
    public Transform spinningShine;
    public ParticleSystem glitter;
    public GameObject box;
    public CarButtonLottery carButton;

    public bool opened;
  }
}
