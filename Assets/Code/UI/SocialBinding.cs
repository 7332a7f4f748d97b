/*
 * Runs a social links panel. The toggle button opens or closes it with a shade fade and scale
 * animations, and each link button opens its web address through the start screen with analytics.
 * Init owns a clone of the prefab and keeps every click subscription in one tracker; Dispose
 * releases them and destroys the clone.
 */
using System;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Utils;
using Assets.Code.Screens;
using Color = UnityEngine.Color;

namespace Assets.Code.UI {
  public class SocialBinding : MonoBehaviour {
    const string YOUTUBE = "https://www.youtube.com/channel/example-channel";
    const string FACEBOOK = "https://www.facebook.com/ExampleStudioKids";
    const string TWITTER = "https://www.twitter.com/ExampleStudioKids";

    [SerializeField] UIClickForwarder toggleButton, shade, youtube, facebook, twitter;
    [SerializeField] GameObject backArrow, heart, container;
    [SerializeField] AnimParams toggleButtonAnims;
    [SerializeField] AnimParams toggleButtonImageAnims;
    [SerializeField] Animations[] socialAnims;

    [SerializeField] Image shadeImage;
    [SerializeField] Color shadeChangeToColor = new Color(0, 0, 0, 0.7f);
    [SerializeField] float shadeFadeTime = 0.30f;

    /// <summary>
    /// One scale step: the target scale and how long it takes to reach it.
    /// </summary>
    [Serializable] public struct TweenTo {
      public Vector3 endValue;
      public float duration;

      public TweenTo(Vector3 endValue, float duration) {
        this.endValue = endValue;
        this.duration = duration;
      }
    }

    /// <summary>
    /// A scale animation: the scale snapped to first, then the steps to play.
    /// </summary>
    [Serializable] public struct AnimParams {
      public Vector3 initialValue;
      public TweenTo[] tweens;

      public AnimParams(Vector3 initialValue, TweenTo[] tweens) {
        this.initialValue = initialValue;
        this.tweens = tweens;
      }
    }

    [Serializable] public struct Animations {
      public Transform transform;
      public AnimParams animParams;

      public Animations(Transform transform, AnimParams animParams) {
        this.transform = transform;
        this.animParams = animParams;
      }
    }

    public class Init : IDisposable {
      public bool socialOpened { get; private set; }
      readonly SocialBinding b;
      readonly DisposableTracker subs = new DisposableTracker();

      public Init(SocialBinding prefab, Transform parent, LORVARELAnalytics analytics) {
        b = prefab.clone();
        b.transform.SetParent(parent, false);
        // Starts transparent to match the closed state that socialOpened begins in.
        b.shadeImage.color = Color.clear;

        subs.track(
          b.shade.onClick.join(b.toggleButton.onClick).subscribe(_ => changeState())
        );

        subs.track(
          b.youtube.onClick.map(_ => YOUTUBE)
            .join(b.facebook.onClick.map(_ => FACEBOOK))
            .join(b.twitter.onClick.map(_ => TWITTER))
            .subscribe(url => StartScreen.openUrl(url, analytics))
        );
      }

      public void changeState() {
        socialOpened = !socialOpened;
        // Killing without completing stops the running fade and skips its callbacks, so a fade-out
        // still in progress cannot deactivate the shade after the panel reopens.
        DOTween.Kill(b.shadeImage, false);

        // The shade turns on as the fade-in starts and turns off only after the fade-out ends, so
        // it stays visible while it fades.
        if (socialOpened)
          b.shadeImage.DOColor(b.shadeChangeToColor, duration: b.shadeFadeTime)
            .OnStart(() => b.shade.gameObject.SetActive(true));
        else
          b.shadeImage.DOColor(Color.clear, duration: b.shadeFadeTime)
            .OnComplete(() => b.shade.gameObject.SetActive(false));

        b.backArrow.SetActive(socialOpened);
        b.heart.SetActive(!socialOpened);

        scale(socialOpened ? b.backArrow.transform : b.heart.transform, b.toggleButtonImageAnims);

        // Opening waits for the toggle button's scale sequence to finish before it shows the
        // container and scales each social item; the callback reads socialOpened at that moment.
        // Closing hides the container at once.
        if (socialOpened)
          scale(b.toggleButton.transform, b.toggleButtonAnims).OnComplete(() => {
            b.container.SetActive(socialOpened); 
            foreach (var anim in b.socialAnims) {
              scale(anim.transform, anim.animParams);
            }
          });
        else
          b.container.SetActive(socialOpened);
      }

      public void Dispose() {
        subs.Dispose();
        UnityEngine.Object.Destroy(b.gameObject);
      }

      /// <summary>
      /// Snaps to the initial scale, then passes one DOScale tween per step, in array order, to
      /// DoTweenUtils.sequence and returns the sequence it builds.
      /// </summary>
      static Sequence scale(Transform transform, AnimParams animParams) {
        transform.localScale = animParams.initialValue;
        return DoTweenUtils.sequence(
          animParams.tweens.Select(t => transform.DOScale(t.endValue, t.duration))
        );
      }
    }
  }
}
