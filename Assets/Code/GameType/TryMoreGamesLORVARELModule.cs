/*
 * Asset pairing a more-games screen prefab with a finished-all-levels screen prefab. Its nested
 * Init builds runtime initializers for both screens, using clones of those prefabs plus shared
 * dependencies such as the screen event stream. It then lists both initializers together as
 * screens.
 */
using System.Collections.Immutable;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.MoreGames;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.GameType {
  [CreateAssetMenu(menuName = "Build/More Games Module")]
  [AdvancedInspector.AdvancedInspector(true)]
  public class TryMoreGamesLORVARELModule : ScriptableObject {
    [SerializeField] LORVARELMoreGamesScreen moreGamesScreen;
    [SerializeField] FinishedAllLevelsScreen finishedAllLevelsScreen;

    public class Init {
      public readonly FinishedAllLevelsScreen.Init finishedAllLevels;
      public readonly LORVARELMoreGamesScreen.InitBase moreGamesScreen;
      public readonly ImmutableList<IScreen> screens;

      /// <summary>
      /// Both initializers receive the same eventStream. Only the more-games screen takes
      /// analytics, promo config, canvas camera and mouse position, and only the finished screen
      /// takes the optional sound.
      /// </summary>
      public Init(
        TryMoreGamesLORVARELModule prefab, LORVARELAnalytics analytics,
        IDelayedInitSubsystem<TLPXPromoStatefulConfig> lorvarelXPromoConfig, 
        IObserver<ScreenEvent> eventStream, Camera canvasCamera, IRxVal<ScreenPosition> mouse, Option<SoundInfo> finishedAllLevelsSound
      ) {
        finishedAllLevels = new FinishedAllLevelsScreen.Init(
          prefab.finishedAllLevelsScreen.clone(), eventStream,
          finishedAllLevelsSound
        );
        moreGamesScreen = new LORVARELMoreGamesScreen.InitBase(
          prefab.moreGamesScreen.clone(), analytics, lorvarelXPromoConfig, eventStream, canvasCamera, mouse
        );
        // The order is finished-all-levels first, then more-games; both Init types must implement
        // IScreen for this to compile.
        screens = ImmutableList.Create<IScreen>(
          finishedAllLevels, moreGamesScreen
        );
      }
    }
  }
}
