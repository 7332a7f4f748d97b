/*
 * Shows a text bubble when a Body-layer collider enters this trigger. If a car instance exists,
 * the car brakes, controls may be turned off, and after the braking time the bubble's text is
 * typed out letter by letter. A click speeds up the typing. Once typing ends, the bubble closes on
 * click or after a delay: its popup animation plays backwards, controls come back and onClose is
 * invoked. State tracks these stages and keeps closePopup from running twice.
 */
using System;
using System.Collections;
using Assets.Code.Screens;
using DG.Tweening;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.InputUtils;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Triggers {
  [RequireComponent(typeof(Collider2D))]
  public class TextBubbleOnTrigger : MonoBehaviour, IMB_OnTriggerEnter2D, IMB_Update, IMB_Awake, IMB_OnValidate {
    [SerializeField, NotNull] TextBubbleBinding textBubble;
    [SerializeField] bool turnOffControlsDuringText = true;
    [SerializeField] bool closeAfterDelay = true;
    [SerializeField] bool closeOnClick = true;
    [SerializeField] float delayBeforeClose = 1;
    [SerializeField] float letterPopDuration = 0.1f;
    [SerializeField] float letterPopFastDuration = 0.005f;
    [SerializeField] UnityEvent onClose;
    [SerializeField] float breakingDuration = 0.2f;

    /// <summary>
    /// Current delay per letter; starts at letterPopDuration and switches to letterPopFastDuration
    /// when a click comes during typing.
    /// </summary>
    float _letterPopDuration;
    enum State {
      NotStarted, Ongoing, OngoingFast, FinishedTyping, Closing
    }

    bool triggered;
    string message = null;

    State state = State.NotStarted;
    /// <summary>
    /// The car's braking coroutine, kept so that closing can stop it early.
    /// </summary>
    Option<UnityEngine.Coroutine> breakCorOpt = F.none<UnityEngine.Coroutine>();

    static Option<PlayScreen.Init.LevelInit> playScreenOpt => PlayScreen.instance;

    public void Awake() {
      // The bubble stays hidden until triggered; Update ignores clicks while it is inactive.
      textBubble.gameObject.SetActive(false);
    }

    IEnumerator typeText(Action onTypingFinished) {
        float dur = _letterPopDuration;
        var wait = new WaitForSeconds(dur);

        foreach (char letter in message) {
          textBubble.text.text += letter;
          
          // The wait is rebuilt only when the delay changed, so a click mid-message takes effect
          // from the next letter.
          if(dur != _letterPopDuration) {
            dur = _letterPopDuration;
            wait = new WaitForSeconds(dur);
          }

          yield return wait;
        }

        state = State.FinishedTyping;
        // With closeAfterDelay off, the bubble closes only on a click when closeOnClick is set, or
        // through a direct call to closePopup.
        if(closeAfterDelay) ASync.WithDelay(delayBeforeClose, onTypingFinished, this);

    }
    public void closePopup() {
      // Covers the delayed close and a click both trying to close the bubble.
      if (state == State.Closing) return;
      state = State.Closing;

      foreach (var cor in breakCorOpt) {
        StopCoroutine(cor);
      }
      breakCorOpt = F.none<UnityEngine.Coroutine>();

      textBubble.popupAnim.DOPlayBackwards();

      // Deactivation and onClose wait until the backwards animation has had its full duration.
      ASync.WithDelay(textBubble.popupAnim.duration, () => {
        if (turnOffControlsDuringText) {
          foreach (var screen in playScreenOpt) screen.setControlsActive(true);
        }
        textBubble.gameObject.SetActive(false);
        onClose.Invoke();
      }, this);
    }

    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (triggered) return;

      if (collision.gameObject.layer == (int)SRLayers.Body) {
        state = State.NotStarted;
        // The bubble's existing text is the message; clearing it lets typeText rebuild it one
        // letter at a time.
        message = textBubble.text.text;
        textBubble.text.text = "";
        _letterPopDuration = letterPopDuration;
        textBubble.gameObject.SetActive(true);
        textBubble.popupAnim.DOPlay();

        // carInstance is iterated as an option: with no car, the bubble opens but triggered stays
        // false and typing never starts, so a later entry runs this again.
        foreach (var car in PlayScreen.carInstance) {
          triggered = true;
          if (turnOffControlsDuringText) {
            foreach (var screen in playScreenOpt) screen.setControlsActive(false);
          }
          breakCorOpt = F.some(StartCoroutine(car.body.breakRoutineV2(breakingDuration)));
          
          // Typing waits for the braking time, counted from the moment the braking coroutine
          // starts.
          ASync.WithDelay(breakingDuration, () => {
            state = State.Ongoing;
            StartCoroutine(typeText(closePopup));
          }, this);
        }
      }
    }

    public void Update() {
      if (!textBubble.gameObject.activeSelf) return;

      // A click during normal typing only speeds it up, and a click after typing ends closes the
      // bubble; clicks in the NotStarted, OngoingFast and Closing states do nothing.
      if (Pointer.isDown) { // if click
        if (state == State.Ongoing) {
          state = State.OngoingFast;
          _letterPopDuration = letterPopFastDuration;
        }
        else if (state == State.FinishedTyping) {
          if (closeOnClick) closePopup();
        }
      }
    }
    /// <summary>
    /// Runs in the editor and forces the required collider into trigger mode so that
    /// OnTriggerEnter2D can fire.
    /// </summary>
    public void OnValidate() {
      var col2d = GetComponent<Collider2D>();
      if (!col2d.isTrigger) {
        col2d.isTrigger = true;
        Log.info($"Turning collider of {name} into trigger, as it is required by {nameof(TextBubbleOnTrigger)} script!");
      }
    }
  }
}
