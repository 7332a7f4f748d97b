/*
 * Presents a multiplication question with answer buttons and acts on the button the user picks.
 * The nested Init clones a template button into a grid once, and each clone's click pushes its
 * index into one shared subject. Each call to show writes a fresh question and labels, then takes
 * the next single click from that subject. That click is reported to analytics, a back event is
 * pushed, and then either the success callback runs or a short error dialog opens. disable
 * disposes the pending click subscription.
 */
using Assets.Code.Init;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Reactive;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens {
  public class ParentalGateScreen : ScreenBehaviour
  {
    [SerializeField] GameObject grid;
    /// <summary>
    /// Template that the constructor clones BUTTON_COUNT times and then hides.
    /// </summary>
    [SerializeField] ParentalButton button;
    [SerializeField] Text questionText;

    ParentalGateScreen() {}

    public class Init : DefaultScreen, IUsableScreen
    {
      public const int BUTTON_COUNT = 6;
      readonly ParentalGateScreen backing;
      readonly LORVARELAnalytics analytics;
      readonly DialogFactory dialogFactory;
      /// <summary>
      /// Carries the index of whichever button was clicked; every clone pushes into it and show
      /// consumes one value.
      /// </summary>
      readonly ISubject<int> buttonClickIdx = new Subject<int>();
      readonly com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream;
      readonly List<ParentalButton> buttons = new List<ParentalButton>();
      readonly DisposableTracker disposableTracker = new DisposableTracker();

      public Init(
        ParentalGateScreen backing, LORVARELAnalytics analytics,
        DialogFactory dialogFactory, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream
      ) : base(enums.ScreensEnum.ParentalGate)
      {
        this.backing = backing;
        this.analytics = analytics;
        this.dialogFactory = dialogFactory;
        this.eventStream = eventStream;

        for (var i = 0; i < BUTTON_COUNT; i++)
        {
          var instance = Object.Instantiate(backing.button);
          instance.transform.SetParent(backing.grid.transform, false);
          instance.gameObject.SetActive(true);

          // Copying i gives each closure its own index instead of the shared loop variable's final
          // value.
          var localIdx = i;
          instance.gameObject.uiClick().subscribe(_ => buttonClickIdx.push(localIdx));
          buttons.Add(instance);
        }

        backing.button.gameObject.SetActive(false);
      }

      public override GameObject gameObject => backing.gameObject;

      public Init show(Action onSuccess)
      {
        // Integer Random.Range excludes the maximum, so number is 5 to 9 and the answer 25 to 45;
        // for example 7 gives "7 x 5 = ?" and 35.
        var number = Random.Range(5, 10);
        backing.questionText.text = $"{number} x {5} = ?";
        
        var answer = number * 5;
        var answerIndex = Random.Range(0, BUTTON_COUNT);
        for (var idx = 0; idx < BUTTON_COUNT; idx++)
          buttons[idx].label.text =
            idx == answerIndex ? answer.s() : randomWrongAnswer(answer).s();

        // Tracked so that disable can drop a subscription still waiting for its click.
        disposableTracker.track(
          buttonClickIdx.subscribeForOneEvent(idx => {
            var correctAnswer = idx == answerIndex;
            analytics.report(new AE_ParentalGate(correctAnswer));
            // Pushed whether or not the answer was right.
            eventStream.push(ScreenEventBackClicked.default_);
            if (correctAnswer)
              onSuccess();
            else
              dialogFactory.createShortInfo("Wrong answer", buttonText: "Close");
          })
        );
        return this;
      }

      static int randomWrongAnswer(int answer) {
        int value;
        // Draws 10 to 99 and retries on the correct answer, so no wrong label shows it.
        do { value = Random.Range(10, 100); } while (value == answer);
        return value;
      }

      public override void disable() {
        base.disable();
        disposableTracker.Dispose();
      }
    }
  }
}
