/*
 * Base for the level-finished screen: it wires the home, restart and next buttons to screen events
 * and offers steps that subclasses run when the screen appears. prepareForShowing hides the
 * buttons and records the win and first-play flags. showButtons then shows the buttons, with next
 * only after a win, and the interstitial and rate-us requests are pushed on their subjects except
 * during a first play experience.
 */
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Screens.Forwarded {
  public abstract class LevelFinishedScreenBase : ScreenBehaviour {
    [SerializeField, NotNull] GameObject buttons;
    [SerializeField, NotNull] UIClickForwarder home, restart, next;

    public abstract Init createScreen(
      IObserver<ScreenEvent> eventStream, WorldModel world, IGameSpecificConfig config,
      GameConfigCommon commonConfig, LORVARELAnalytics analytics, Option<GameCoinsModel> coinsModelOpt,
      Option<SoundInfo> watchAdToGetMoreCoinsSound, Future<LORVARELAds> adsF
    );

    public abstract class Init : DefaultScreen, IUsableScreen {
      readonly LevelFinishedScreenBase backing;
      protected readonly Future<LORVARELAds> adsF;
      protected readonly Subject<CarsSkinModel> _selectNewCar = new Subject<CarsSkinModel>();
      readonly Subject<Unit> _showInterstitial = new Subject<Unit>(), _showRateUs = new Subject<Unit>();
      /// <summary>
      /// Set by prepareForShowing and read by the show steps, so prepareForShowing must run first;
      /// otherwise both flags stay false.
      /// </summary>
      bool won, firstPlayExperience;

      public IObservable<CarsSkinModel> selectNewCar => _selectNewCar;
      public IObservable<Unit> showInterstitial => _showInterstitial;
      public IObservable<Unit> showRateUs => _showRateUs;
      public override GameObject gameObject => backing.gameObject;
      protected abstract ScreenEvent onHomeClicked { get; }

      protected Init(LevelFinishedScreenBase backing, IObserver<ScreenEvent> eventStream, Future<LORVARELAds> adsF)
        : base(ScreensEnum.LevelFinished) {
        this.backing = backing;
        this.adsF = adsF;
        // onHomeClicked is read when the button is clicked, not here, so the subclass constructor
        // has finished before the property is used.
        backing.home.onClick.subscribe(_ => eventStream.push(onHomeClicked));
        backing.restart.onClick.subscribe(_ => eventStream.push(ScreenEventRestartClicked.instance));
        backing.next.onClick.subscribe(_ => eventStream.push(ScreenEventNextLevelClicked.instance));
      }

      public virtual void prepareForShowing(
        LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience
      ) {
        won = data.won;
        this.firstPlayExperience = firstPlayExperience;
        // The buttons stay hidden until a subclass calls showButtons or
        // showInterstitialAndButtonsAndRateUs.
        backing.buttons.SetActive(false);
      }

      protected void showButtons() {
        backing.buttons.SetActive(true);
        backing.next.gameObject.SetActive(won);
      }

      protected void showInterstitialAd() {
        if (!firstPlayExperience) _showInterstitial.push(F.unit);
      }

      protected void showRateUsDialog() {
        if (!firstPlayExperience) _showRateUs.push(F.unit);
      }

      /// <summary>
      /// Runs all three steps at once and returns an already completed future, so anything chained
      /// on it continues immediately.
      /// </summary>
      protected Future<Unit> showInterstitialAndButtonsAndRateUs() {
        showInterstitialAd();
        showButtons();
        showRateUsDialog();
        return Future.successful(F.unit);
      }
    }
  }
}
