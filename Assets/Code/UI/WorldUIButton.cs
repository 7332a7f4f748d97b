/*
 * Places a screen-space button over a world object and fires code events when it is pressed. Setup
 * waits for the play screen: it creates the button from a prefab, wires it to the player's y
 * action, and subscribes to clicks or presses. Every late update then moves the button to follow
 * the object on screen, and enabling or disabling the component shows or hides the button and
 * fires the matching events.
 */
using System;
using Assets.modules.code_events.Events;
using Assets.Code.Screens;
using Assets.Code.Screens.PlayUI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using TypeSafe;
using AdvancedInspector;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.Serialization;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

namespace Assets.Code.UI {
  public class WorldUIButton : MonoBehaviour, IMB_Start, IMB_LateUpdate, IMB_OnDisable, IMB_OnEnable {
    [SerializeField, DontAllowSceneObject] UIDownUpForwarder prefab;
    
    [SerializeField] bool disableOnClick;
    [SerializeField] bool turnOnButtonOnEnable;
    [SerializeField] bool onlyTouch;
    
    [SerializeField, CreateDerived, FormerlySerializedAs("codeEvents")] CodeEvent[] onDownCodeEvents;
    [SerializeField, CreateDerived] CodeEvent[] onEnableCodeEvents;
    [SerializeField, CreateDerived] CodeEvent[] onDisableCodeEvents;
    
    /// <summary>
    /// Set last in the setup callback, so LateUpdate never positions the button before the camera
    /// is known.
    /// </summary>
    bool initialized;
    UIDownUpForwarder uiDownUpForwarder;
    Camera camera;

    public void Start() {
      PlayScreen.onPlayScreenInitialized(instance => {
        camera = instance.camera;
        // Creating the UIDownUpForwarder
        uiDownUpForwarder = Instantiate(prefab);
        foreach (var backing in F.opt(instance.playUIInit as StandardPlayUI.Init)) {
          uiDownUpForwarder.transform.SetParent(backing.backing.transform, false);
          // Placing it right after the go zone in sibling order draws it above that zone.
          uiDownUpForwarder.transform.SetSiblingIndex(backing.backing.goZone.transform.GetSiblingIndex() + 1);
        }
        
        var button = new PlayUI.PlayUIButton(
          uiDownUpForwarder,
          new[] { uiDownUpForwarder.gameObject },
          new[] { InputController.playerActions.y },
          actionButton: null,
          disabledChecker: () => uiDownUpForwarder.enabled && uiDownUpForwarder.gameObject.activeInHierarchy
        );

        Action buttonAction = () => {
          onDownCodeEvents.invoke();
          if (disableOnClick) {
            // Disabling the component runs OnDisable, which hides the button and fires the disable
            // events.
            enabled = false;
          }
        };

        (onlyTouch ? button.onClick : button.onDown).subscribeWhileAlive(
          gameObject,
          _ => buttonAction()
        );

        initialized = true;
      });
    }

    public void LateUpdate() {
      // Moving the UIDownUpForwarder
      if (initialized) {
        if (uiDownUpForwarder) {
          // Viewport coordinates run 0..1 from the bottom-left, and subtracting 1 from y measures
          // from the top: (0.25, 0.75) in an 800 by 600 parent gives (200, -150).
          var viewportPoint = camera.WorldToViewportPoint(transform.position);
          var downUpForwarderTransform = (RectTransform) uiDownUpForwarder.transform;
          var size = ((RectTransform) downUpForwarderTransform.parent).rect.size;
          var x = viewportPoint.x * size.x;
          var y = (viewportPoint.y - 1) * size.y;
          downUpForwarderTransform.anchoredPosition = new Vector2(x, y);
        }
      }
    }

    public void OnDisable() {
      if (uiDownUpForwarder) {
        uiDownUpForwarder.gameObject.SetActive(false);
        onDisableCodeEvents.invoke();
      }
    }

    public void OnEnable() {
      // On first enable this runs before Start has created the button, so nothing happens then.
      if (uiDownUpForwarder && turnOnButtonOnEnable) {
        uiDownUpForwarder.gameObject.SetActive(true);
        onEnableCodeEvents.invoke();
      }
    }
  }
}
