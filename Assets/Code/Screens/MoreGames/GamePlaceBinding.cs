/*
 * Binds one game entry in a games list: a logo loaded from a future texture, an optional name
 * label, a click forwarder and a "new" badge. Each constructor of Init wires these parts. The
 * first shows the name and links a shared reactive flag to the badge; a click clears the flag. The
 * second turns each click into a screen event built from this Init. Both register their
 * subscriptions and the logo loader with one tracker, so disposing the Init releases them
 * together.
 */
namespace Assets.Code.Screens.MoreGames {
  using System;
  using JetBrains.Annotations;
  using com.beltelor.LORVARELLib.dispose;
  using com.beltelor.LORVARELLib.Extensions;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Reactive;
  using com.beltelor.ObroVia.unity_serialization;
  using com.beltelor.LORVARELLib.Components;
  using com.beltelor.LORVARELLib.Concurrent;
  using UI;
  using UnityEngine;
  using UnityEngine.Serialization;
  using UnityEngine.UI;

  public class GamePlaceBinding : MonoBehaviour {
    [SerializeField] private ImageFromWWW image;
    [SerializeField] private UnityOptionText text;
    [SerializeField, FormerlySerializedAs("click")] private UIClickForwarder _click;
    [SerializeField, NotNull, AdvancedInspector.Help(AdvancedInspector.HelpType.Info, "Badge that shows that the game is 'new'. It will be turned off when the game is considered not new.")] private GameObject newGameBadge;

    public UIClickForwarder click => _click;

    /// <summary>
    /// Holds the live wiring for one entry; dispose it when the entry is dropped so the logo
    /// texture and subscriptions are released.
    /// </summary>
    public class Init : IDisposable {
      public readonly ImageFromWWW.Init gameLogo;
      public readonly GamePlaceBinding backing;
      private readonly DisposableTracker tracker = new DisposableTracker();
      /// <summary>
      /// Emits this Init on each click, so subscribers can tell which entry was tapped.
      /// </summary>
      public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Init> onClick;

      public Init(GamePlaceBinding binding, Future<Texture2D> textureFtr, string name, IRxRef<bool> newGameRx) {
        backing = binding;
        gameLogo = new ImageFromWWW.Init(binding.image, textureFtr);
        onClick = binding.click.onClick.map(_ => this);

        // The label is optional; with no text component the name is simply not shown.
        foreach (var txt in binding.text.value) {
          txt.text = name;
        }

        tracker.track(gameLogo);
        // The badge's active state follows the flag, so setting it false anywhere hides the badge.
        tracker.track(newGameRx.subscribe(binding.newGameBadge.SetActive));
        // The first click marks the game as seen; later clicks set the same false value again.
        tracker.track(onClick.subscribe(_ => newGameRx.value = false));
      }

      public Init(
        GamePlaceBinding binding, Future<Texture2D> textureFtr,
        com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, Fn<Init, ScreenEvent> clickEvent
      ) {
        backing = binding;
        gameLogo = new ImageFromWWW.Init(binding.image, textureFtr);
        onClick = binding.click.onClick.map(_ => this);
        tracker.track(gameLogo);
        // The caller's function turns the clicked entry into a screen event, which is pushed on
        // every click.
        tracker.track(onClick.subscribe(init => eventStream.push(clickEvent(init))));
      }

      public void Dispose() => tracker.Dispose();
    }
  }
}
