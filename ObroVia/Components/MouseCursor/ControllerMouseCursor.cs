/*
 * Moves an on-screen cursor with controller axes and replays the A button as UI pointer events.
 * The nested Init parents the cursor under the root canvas and shows it only while a controller is
 * connected and its own enabled flag is set. When shown, it installs its per-frame handler on the
 * component's onUpdate event, which Update invokes. The handler accelerates the cursor along the
 * speed asset's curve, clamps it to the screen, and raycasts at its position when A is pressed or
 * released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.beltelor.ObroVia.Components.MouseCursor {
  public class ControllerMouseCursor : MonoBehaviour, IMB_Update {
    [UsedImplicitly] public class Init {
      readonly ControllerMouseCursor backing;
      readonly IRxVal<Canvas> rootCanvas;
      readonly int sortingLayerID;
      readonly IRxRef<ScreenPosition> _cursorPosition = RxRef.a(new ScreenPosition(Vector2.zero));
      public IRxVal<ScreenPosition> cursorPosition => _cursorPosition;
      readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
      public readonly IRxRef<bool> enabled = RxRef.a(false);
      readonly float minCursorMovementSpeed;
      readonly float maxCursorMovementSpeed;
      float speedCurveTime;
      float currentCursorMovementSpeed;

      public Init(ControllerMouseCursor backing, IRxVal<Canvas> rootCanvas, int sortingLayerID) {
        this.backing = backing;
        this.rootCanvas = rootCanvas;
        this.sortingLayerID = sortingLayerID;

        // Reparents with worldPositionStays false, so the cursor keeps its local layout whenever
        // the root canvas changes.
        rootCanvas.subscribe(c => 
          backing.mouseCursorTransform.SetParent((RectTransform)c.transform, false));

        // Asset speeds are divided by 20, and the step moves speed × screen height per second. The
        // default minimum of 15 gives 0.75 and the maximum of 35 gives 1.75 screen heights per
        // second.
        this.minCursorMovementSpeed = backing.cursorSpeed.minCursorMovementSpeed / 20f;
        this.maxCursorMovementSpeed = backing.cursorSpeed.maxCursorMovementSpeed / 20f;
        this.currentCursorMovementSpeed = minCursorMovementSpeed;

        // Both flags must be true for the cursor to show; losing the controller hides it even when
        // enabled stays set.
        RxValOps.zip(
          ControllerIsConnected.isConnected, enabled
        ).subscribeWhileAlive(
          backing.gameObject, 
          t => setEnabled(t._1 && t._2)
        );
      }

      void setEnabled(bool enabled) {
        backing.canvas.sortingLayerID = sortingLayerID;
        backing.gameObject.SetActive(enabled);

        // Assigning with = rather than += means enabling again never stacks a second copy of
        // onUpdate.
        if (enabled) backing.onUpdate = onUpdate;
        else backing.onUpdate -= onUpdate;
      }

      void onUpdate() {
        var a = InputController.playerActions.a;
        var p = InputController.playerActions;
        // The cursor stays still while A or B is held, so it cannot drift during a press.
        if (!a.IsPressed && !p.b) {
          var horizontal = p.horizontal.Value;
          var vertical = p.vertical.Value;
          if (
            !Mathf.Approximately(horizontal, 0f) ||
            !Mathf.Approximately(vertical, 0f)
          ) {
            // Unscaled time keeps acceleration and movement working while the game is paused by
            // timeScale.
            speedCurveTime += Time.unscaledDeltaTime;
            var position = _cursorPosition.value.position;
            var step = ((float)Screen.height / (1f / currentCursorMovementSpeed)) * Time.unscaledDeltaTime;
            // Clamped to the last pixel, so on a 1920-wide screen x stays within 0 to 1919.
            position.x = Mathf.Clamp(position.x + step * horizontal, 0f, Screen.width - 1);
            position.y = Mathf.Clamp(position.y + step * vertical, 0f, Screen.height - 1);
            _cursorPosition.value = new ScreenPosition(position);
            Vector2 localPosition;
            // Converts the screen point into the root canvas's local space through its world
            // camera, so the graphic lines up with the tracked screen position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
              (RectTransform) rootCanvas.value.transform, position, rootCanvas.value.worldCamera,
              out localPosition
            );
            backing.mouseCursorTransform.localPosition = localPosition;
            // Sets the speed for the next frame by smoothstepping between min and max using the
            // curve value at the accumulated time. With the default curve, full speed is reached
            // after one second of continuous input.
            currentCursorMovementSpeed = 
              Mathf.SmoothStep(
                minCursorMovementSpeed, maxCursorMovementSpeed, backing.cursorSpeed.animCurve.Evaluate(speedCurveTime)
              );
          }
          else {
            // Releasing the stick resets acceleration, so the next movement starts slow again.
            currentCursorMovementSpeed = minCursorMovementSpeed;
            speedCurveTime = 0f;
          }
        }

        // Press and release are still delivered while movement is suppressed.
        if (a.WasPressed || a.WasReleased) {
          var evtData = new PointerEventData(EventSystem.current);
          evtData.position = _cursorPosition.value.position;
          evtData.button = PointerEventData.InputButton.Left;
          // RaycastAll clears and refills the reused list sorted by hit order, so the first entry
          // is the topmost hit.
          EventSystem.current.RaycastAll(evtData, raycastResults);
          if (raycastResults.Any()) {
            var go = raycastResults.First().gameObject;
            if (a.WasPressed) {
              ExecuteEvents.ExecuteHierarchy(go, evtData, ExecuteEvents.pointerDownHandler);
            }
            // On release, pointer-up and then click go to whatever is under the cursor at that
            // moment.
            if (a.WasReleased) {
              ExecuteEvents.ExecuteHierarchy(go, evtData, ExecuteEvents.pointerUpHandler);
              ExecuteEvents.ExecuteHierarchy(go, evtData, ExecuteEvents.pointerClickHandler);
            }
          }
        }
      }
    }

    [SerializeField, NotNull]
    MouseCursorSpeedVariables cursorSpeed;
    [SerializeField, NotNull] RectTransform mouseCursorTransform;
    [SerializeField, NotNull] Canvas canvas;

    /// <summary>
    /// Stays null until Init enables the cursor, so Update does nothing before then.
    /// </summary>
    event Action onUpdate;
    public void Update() { onUpdate?.Invoke(); }
  }

  [Serializable]
  [CreateAssetMenu(menuName = "Mouse Cursor Speed")]
  [AdvancedInspector]
  public class MouseCursorSpeedVariables : ScriptableObject {
    public AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float minCursorMovementSpeed = 15f;
    public float maxCursorMovementSpeed = 35f;
  }
}
