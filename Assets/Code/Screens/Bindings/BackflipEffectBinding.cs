/*
 * Plays a timed effect: Start builds one paused, reusable sequence and hides both parts, and
 * runAnimations replays it from the start.
 */
#region

using com.beltelor.LORVARELLib.Components.Interfaces;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class BackflipEffectBinding : MonoBehaviour, IMB_Start, IMB_OnDestroy {
    #pragma warning disable 649
    [NotNull] public DOTweenAnimation iconAnim;
    [NotNull] public Graphic textGraphic;
    #pragma warning restore 649

    Tween textTween;

    public void Start() {
      disableItems();

      // At time 0 the text appears, shrinks from 2.5 times its size and fades in over 0.4 s; at
      // 0.4 s the icon animation starts; at 2.5 s both are hidden again. Auto-kill is off so
      // Restart can replay it, which is why OnDestroy kills it explicitly; runAnimations needs
      // Start to have run first.
      textTween = DOTween.Sequence()
        .SetAutoKill(false).Pause()
        .AppendCallback(() => textGraphic.gameObject.SetActive(true))
        .Insert(0, textGraphic.transform.DOScale(1, 0.4f).SetEase(Ease.InQuint).ChangeStartValue(Vector3.one*2.5f))
        .Insert(0, textGraphic.DOFade(1, 0.4f).SetEase(Ease.Linear).ChangeStartValue(new Color(0, 0, 0, 0)))
        .InsertCallback(0.4f, () => {
          iconAnim.gameObject.SetActive(true);
          iconAnim.tween.Restart(true);
        })
        .InsertCallback(2.5f, disableItems);
    }

    void disableItems() {
      iconAnim.gameObject.SetActive(false);
      textGraphic.gameObject.SetActive(false);
    }

    public void runAnimations() {
      textTween.Restart(true);
    }

    public void OnDestroy() {
      textTween.Kill();
    }
  }
}
