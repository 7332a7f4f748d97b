/*
 * Runs the end-of-game screen shown once every level is finished. Its Init wraps the scene object
 * and forwards button clicks into the shared screen event stream. The close button sends a home
 * event. The "more apps" and "try" buttons are merged into one stream that sends a more-games
 * event carrying this screen. Activating the screen plays the optional completion sound before the
 * base activation runs.
 */
namespace Assets.Code.Screens.MoreGames {
  using Events;
  using Sounds;
  using com.beltelor.LORVARELLib.Components;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Reactive;
  using UnityEngine;

  public class FinishedAllLevelsScreen : ScreenBehaviour {
    [SerializeField] private UIClickForwarder tryButton;
    [SerializeField] private UIClickForwarder moreAppsButton;
    [SerializeField] private UIClickForwarder closeButton;

    /// <summary>
    /// Builds the usable screen around the scene object; every click subscription is made once,
    /// here in the constructor.
    /// </summary>
    public new class Init : DefaultScreen, IUsableScreen {
      private readonly FinishedAllLevelsScreen backing;
      private readonly Option<SoundInfo> finishedAllLevelSound;

      public Init(FinishedAllLevelsScreen backing, IObserver<ScreenEvent> eventStream, Option<SoundInfo> finishedAllLevelSound) 
        : base(enums.ScreensEnum.FinishedAllLevels) {
        this.backing = backing;
        this.finishedAllLevelSound = finishedAllLevelSound;

        backing.closeButton.onClick.subscribe(_ => eventStream.push(ScreenEventHomeClicked.instance));

        // Both buttons lead to the same event, so their click streams are joined rather than
        // subscribed to separately.
        backing.moreAppsButton.onClick.join(backing.tryButton.onClick)
          .subscribe(_ => eventStream.push(new ScreenEventMoreGamesClicked(this)));
      }

      /// <summary>
      /// The device back button does nothing on this screen, whatever the flavor.
      /// </summary>
      public override bool backButtonEnabled(GameFlavor flavor) => false;

        public override GameObject gameObject => backing.gameObject;

      public override void onBecomeActive() {
        finishedAllLevelSound.playIfSet();
        base.onBecomeActive();
      }
    }
  }
}
