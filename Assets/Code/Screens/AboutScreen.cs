/*
 * Wires the about screen's serialized buttons when its Init wrapper is built. The two legal
 * buttons open external pages through Application.OpenURL, and close pushes a back-clicked event
 * into the supplied screen event stream. The data collection toggle is shown and set up only when
 * the injected flag allows it. All subscriptions are made in the constructor, so building a second
 * Init for the same backing adds a second set of handlers.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.enums;
using Code.Init;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Data.typeclasses.Str;

namespace Assets.Code.Screens {
  public class AboutScreen : ScreenBehaviour {
    [SerializeField, NotNull] UIClickForwarder close;
    [SerializeField, NotNull] UIClickForwarder termsOfService;
    [SerializeField, NotNull] UIClickForwarder privacyPolicy;
    [SerializeField, NotNull] DataCollectionToggle dataCollection;

    /// <summary>
    /// Private constructor, so the component cannot be created with new and is only made by Unity.
    /// </summary>
    AboutScreen() {}

    public class Init : DefaultScreen, IUsableScreen {
      readonly AboutScreen backing;

      public override GameObject gameObject => backing.gameObject;

      public Init(
        AboutScreen backing, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream,
        DataCollectionAllowed enableDataCollection,
        Factories.DialogFactory dialogFactory
      ) : base(ScreensEnum.About) {
        this.backing = backing;
        
        backing.privacyPolicy.onClick.subscribe(_ => Application.OpenURL(ConsentGate.PRIVACY_POLICY_LINK));
        backing.termsOfService.onClick.subscribe(_ => Application.OpenURL(ConsentGate.TERMS_OF_USE_LINK));

        backing.close.onClick.subscribe(_ => eventStream.push(ScreenEventBackClicked.default_));

        // Visibility and setup use the same flag, so a hidden toggle never gets an Init wired to
        // it.
        backing.dataCollection.gameObject.SetActive(enableDataCollection.value);
        if (enableDataCollection.value) {
          // The Init is built only for the subscriptions its constructor makes, and the returned
          // object is not kept.
          new DataCollectionToggle.Init(backing.dataCollection, dialogFactory).forSideEffects();
        }
      }
    }
  }
}
