/*
 * Runs the start screen. The Unity behaviour holds serialized references, and its nested Init
 * turns them into reactive state when constructed, places an optional logo and animates the
 * screen's entry. Two reactive flags drive the cross-promo UI: the button flag shows the promo
 * button, and the banner and game slots appear only when both flags are true. The game slot
 * bindings come from a future mapped over the delayed-init promo config. Each activation starts a
 * coroutine that waits for those games and their logos, fades in the banner and pops in the slots.
 * Disable stops that coroutine and bumps a run counter, so texture callbacks left over from an old
 * run do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Init;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.MoreGames;
using Assets.Code.Screens.enums;
using Assets.Code.UI;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Models;
using com.beltelor.ObroVia.Repository;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Coroutine = com.beltelor.LORVARELLib.Concurrent.Coroutine;

namespace Assets.Code.Screens {
  public class StartScreen : ScreenBehaviour {
    [SerializeField] [NotNull] [FormerlySerializedAs("start")]
    UIClickForwarder _start = null;

    [SerializeField] [NotNull] [FormerlySerializedAs("startImage")]
    Image _startImage = null;

    [SerializeField] [NotNull] UIClickForwarder lorvarelXPromo = null;

    [SerializeField] [NotNull] RectTransform _settings = null;

    [SerializeField] [NotNull] RectTransform promoGamePlacesParent = null;
    [SerializeField] [NotNull] SocialBinding _socialPrefab = null;

    [SerializeField] [NotNull] List<GamePlaceBinding> promoGamePlaces = null;

    [SerializeField] [NotNull] Image _xpromoBackgroundBanner = null;

    StartScreen() {}

    /// <summary>
    /// Opens the link first and then reports the click to analytics; nothing here checks the url.
    /// </summary>
    public static void openUrl(string url, LORVARELAnalytics analytics) {
      Application.OpenURL(url);
      analytics.report(new AE_LinkClicked(url));
    }
    
    public class Init : DefaultScreen, IStartScreen {
      public override bool backButtonEnabled(GameFlavor flavor) => false;
      /// <summary>
      /// Empty unless the constructor instantiated a logo; runAnimations animates the logo only
      /// when it is set.
      /// </summary>
      readonly Option<LogoUIBinding> logoUIOpt = None._;
      readonly StartScreen backing;
      readonly IDelayedInitSubsystem<TLPXPromoStatefulConfig> lorvarelXPromoConfig;
      readonly SocialBinding.Init social;
      /// <summary>
      /// The button flag alone toggles the promo button's GameObject, while the sidebar flag has
      /// effect only together with it through the zip below.
      /// </summary>
      readonly IRxRef<bool> activeXPromoButton = RxRef.a(false);
      readonly IRxRef<bool> activeXPromoSidebar = RxRef.a(false);
      readonly Future<ImmutableList<GamePlaceBinding.Init>> xPromoGames;
      
      /// <summary>
      /// Cleared after the first onBecomeActive, so the entry animations and the 1500 ms promo
      /// delay happen on first activation only.
      /// </summary>
      bool firstEnable = true;
      /// <summary>
      /// Run counter incremented by disable; each coroutine run captures it, and texture callbacks
      /// compare against it to detect that the screen was disabled since.
      /// </summary>
      int xPromoRun;
      /// <summary>
      /// Banner alpha as set up on the behaviour, read before any run sets it to zero, so every
      /// fade returns to the authored value.
      /// </summary>
      readonly float originalXpromoBackFade;

      Coroutine xPromoAnimCoroutine;

      public Init(
        StartScreen backing, IDelayedInitSubsystem<TLPXPromoStatefulConfig> lorvarelXPromoConfig,
        Option<LogoUIBinding> logoUiPrefab, Sprite playIcon, LORVARELAnalytics analytics,
        com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, Option<GreedyGamePromotion.Init> ggPromotion
      ) : base(ScreensEnum.Start) {
        this.backing = backing;
        this.lorvarelXPromoConfig = lorvarelXPromoConfig;
        originalXpromoBackFade = backing._xpromoBackgroundBanner.color.a;
        
        activeXPromoButton.subscribe(enabled =>
          backing.lorvarelXPromo.gameObject.SetActive(enabled)
        );
        // Sidebar is visible only when both flags are true; for example,
        // setTLPXPromoVisible(false) hides the banner and slots even after the animation has set
        // the sidebar flag.
        activeXPromoButton
          .zip(activeXPromoSidebar)
          .subscribe(t => {
            var sidebarVisible = t._1 && t._2;
            backing._xpromoBackgroundBanner.gameObject.SetActive(sidebarVisible);
            backing.promoGamePlacesParent.gameObject.SetActive(sidebarVisible);
          });

        // When the config future completes, reads the current config value, computes button
        // settings for the current time and the downloaded version id, drops entries whose isNew
        // is true, and binds each remaining one to the promoGamePlaces slot at its positionIndex
        // (which must be a valid index into that list). No config value yields an empty list. A
        // slot click produces an event carrying that game's settings and logo texture future.
        xPromoGames = lorvarelXPromoConfig.future.map(gamesStatefulConfig => 
          gamesStatefulConfig.configProvider.value.map(
            config => TLPXPromoStatefulConfig.xPromoGridButtonStatefulSettings(
              config, DateTime.Now, gamesStatefulConfig.downloadedAt.id.@as<LORVARELVersionID>()
            ).filter(game => !game.isNew.value).map(buttonSettings =>
              new GamePlaceBinding.Init(
                backing.promoGamePlaces[buttonSettings.gridButtonSettings.positionIndex],
                buttonSettings.gridButtonSettings.imageFtr,
                eventStream,
                button =>
                  new ScreenEventMoreGamesClicked(this,
                    new ScreenEventMoreGamesClicked.XPromoGameData(
                      buttonSettings.gridButtonSettings, button.gameLogo.textureFtr
                    ))
              )
            ).toImmutableList()
          ).getOrElse(ImmutableList<GamePlaceBinding.Init>.Empty)
        );
        
        startImage.sprite = playIcon;
        
        // The promotion's logo, when present, is used in preference to logoUiPrefab; iterating the
        // Option runs the body zero or one time.
        foreach (var logoPrefab in (ggPromotion.map(_ => _.logo) || logoUiPrefab)) {
          var logoUI = UnityEngine.Object.Instantiate(logoPrefab);
          // worldPositionStays false keeps the prefab's local layout under the screen's transform.
          logoUI.transform.SetParent(backing.transform, worldPositionStays: false);
          // Moves the play button to the offset that the chosen logo prefab defines.
          startImage.transform.localPosition = logoPrefab.playButtonOffset;
          logoUIOpt = logoUI.some();
        }
        
        social = new SocialBinding.Init(backing._socialPrefab, backing.transform, analytics);
        
        // The plain promo button sends the event with no game data, unlike a slot click, which
        // carries its game.
        backing.lorvarelXPromo.onClick.subscribe(_ =>
          eventStream.push(new ScreenEventMoreGamesClicked(
            this, Option<ScreenEventMoreGamesClicked.XPromoGameData>.None
          )));
      }

      public override GameObject gameObject => backing.gameObject;
      public UIClickForwarder start => backing._start;
      public Image startImage => backing._startImage;
      public RectTransform settings => backing._settings;

      /// <summary>
      /// Asks for the promo config on every activation. The first activation also runs the entry
      /// animations and delays the promo by 1500 ms, and later ones use zero delay. firstEnable is
      /// cleared only after the coroutine is created, so the delay is chosen first.
      /// </summary>
      public override void onBecomeActive() {
        base.onBecomeActive();
        lorvarelXPromoConfig.tryInit();
        if (firstEnable) runAnimations();
        xPromoAnimCoroutine = new UnityCoroutine(backing, 
          runXPromoAnimation(firstEnable ? 1500.millis() : Duration.zero)
        );
        firstEnable = false;
      }

      /// <summary>
      /// Stopping the coroutine does not remove onComplete callbacks it already registered, so the
      /// counter bump is what silences them. The slots are hidden so the next activation pops them
      /// in again.
      /// </summary>
      public override void disable() {
        xPromoAnimCoroutine.stop();
        xPromoRun++;
        foreach (var xPromo in backing.promoGamePlaces) 
          xPromo.gameObject.SetActive(false);
        base.disable();
      }

      /// <summary>
      /// Only the button flag changes here; the sidebar follows through the zip subscription.
      /// </summary>
      public void setTLPXPromoVisible(bool visible) {
        activeXPromoButton.value = visible;
      }

      void runAnimations() {
        foreach (var t in logoUIOpt)
          runAnimation(t.transform, 0.2f);
        runAnimation(startImage.transform, 0.5f);
      }

      IEnumerator runXPromoAnimation(Duration delay) {
        // Hides the sidebar at the start of every run, until the checks below pass.
        activeXPromoSidebar.value = false;
        var calledAt = Time.time;
        var run = xPromoRun;
        yield return WaitForFuture.coroutineWait(xPromoGames);
        var xPromoGameList = xPromoGames.value.@get;
        var gameLogoList = xPromoGameList.Select(gamePlace => gamePlace.gameLogo).ToImmutableList();
        
        // Stops early, leaving the sidebar hidden, when the promo button is inactive or no games
        // survived the filter.
        if (!backing.lorvarelXPromo.gameObject.activeSelf || !gameLogoList.nonEmpty()) yield break;
        
        // Alpha is set to zero before the sidebar shows, so the fade starts from transparent.
        backing._xpromoBackgroundBanner.color = backing._xpromoBackgroundBanner.color.withAlpha(0f);
        activeXPromoSidebar.value = true;
        
        // Built from every game's logo texture future; the wait below resumes once
        // Future.firstOf's result completes.
        var atLeastOneTextureLoaded = Future.firstOf(
          gameLogoList.Select(gameLogo => gameLogo.textureFtr)
        );
                
        yield return WaitForFuture.coroutineWait(atLeastOneTextureLoaded);

        // Time already spent waiting counts against the delay: with 1500 ms and 0.4 s spent, it
        // waits 1.1 s; with 2 s spent, the negative remainder clamps to zero.
        var timePassed = (Time.time - calledAt).seconds();
        var animationDelay = (delay - timePassed).max(Duration.zero, Duration.comparable);
        yield return new WaitForSeconds(animationDelay.seconds);

        var animation = backing._xpromoBackgroundBanner.DOFade(originalXpromoBackFade, 0.5f);
        animation.Play();
        yield return animation.WaitForCompletion();

        // Each slot appears on its own when its texture completes, and only if no disable happened
        // since this run began.
        foreach (var xPromoGame in xPromoGameList) {
          xPromoGame.gameLogo.textureFtr.onComplete(_ => {
            if (run != xPromoRun) return;
            xPromoGame.backing.gameObject.SetActive(true);
            scaleAnimationSequence(xPromoGame.backing.transform).Play();
          });
        }
      }
      /// <summary>
      /// Starts flat (scale 0.8, 0), grows to height 1.1 in 0.15 s, widens to 1.1 in 0.3 s, then
      /// settles at 1 in 0.15 s, for 0.6 s in total.
      /// </summary>
      static Sequence scaleAnimationSequence(Transform transformToAnimate) {
        transformToAnimate.localScale = new Vector3(0.8f, 0f, 1f);
        var first = transformToAnimate.DOScale(new Vector3(0.8f, 1.1f, 1f), 0.15f);
        var second = transformToAnimate.DOScale(new Vector3(1.1f, 1.1f, 1f), 0.3f);
        var third = transformToAnimate.DOScale(new Vector3(1, 1, 1), 0.15f);

        return DOTween.Sequence()
          .Append(first)
          .Append(second)
          .Append(third);
      }

      /// <summary>
      /// From() makes the tween start 1000 units lower on local Y and bounce up to the current
      /// position over 1 s after the delay; the logo uses 0.2 s and the play button 0.5 s.
      /// </summary>
      static void runAnimation(Transform t, float delay)
        => t.DOLocalMoveY(-1000, 1f).From().SetDelay(delay).SetEase(Ease.OutBounce);

      /// <summary>
      /// While the social panel is open, Back toggles it and returns false; otherwise it returns
      /// true.
      /// </summary>
      public override bool handleBack() {
        if (social.socialOpened) {
          social.changeState();
          return false;
        }
        else return true;
      }
    }
  }
}
