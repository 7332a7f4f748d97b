/*
 * Extends the tank HUD with an ammo bar and an airstrike. A uint ref owned by the caller counts
 * collected ammo. Each change redraws the bar, capped at maxAmmo, and switches the airstrike icon
 * to its active color once the count reaches maxAmmo. The airstrike button, bound to action y,
 * resets the count to 0 and spawns the airstrike prefab at the car body's position.
 */
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using game_general.Utils.Behaviours;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static com.beltelor.ObroVia.Components.Controller.InputController;

namespace Assets.Code.Screens.PlayUI {
  public class TankPlayUIWithAmmo : TankPlayUI {

    [SerializeField, NotNull]
    GameObject airstrikePrefab;

    [SerializeField, NotNull]
    UIClickForwarder airstrikeButton;

    [SerializeField, NotNull]
    BlockBar ammoBar;

    [SerializeField, NotNull]
    Image aistrikeImage;

    [SerializeField]
    Color inactiveAirstrikeColor;
    [SerializeField]
    Color activeAirstrikeColor;

    /// <summary>
    /// Ammo needed for an airstrike, and also the bar's capacity.
    /// </summary>
    [SerializeField] uint maxAmmo = 5;

    public class Init : TankPlayUI.Init {
      /// <summary>
      /// ammoCollectibles belongs to the caller; this Init both reads it and resets it.
      /// </summary>
      public Init(TankPlayUIWithAmmo backing, StandardPlayUIConstructorParams parameters, IRxRef<uint> ammoCollectibles) : base(backing, parameters) {

        var maxAmmo = backing.maxAmmo;
        backing.ammoBar.maxActions = maxAmmo;
        backing.aistrikeImage.color = backing.inactiveAirstrikeColor;

        ammoCollectibles.subscribeWhileAlive(
                                             backing.gameObject,
                                             ammoCount => {
                                               // Counts above maxAmmo are capped for display only;
                                               // for example, 7 with a maximum of 5 shows 5 blocks
                                               // and the active icon color.
                                               backing.ammoBar.activeActions = ammoCount < maxAmmo ? ammoCount : maxAmmo;
                                               backing.aistrikeImage.color = ammoCount >= maxAmmo ? backing.activeAirstrikeColor : backing.inactiveAirstrikeColor;
                                             }
                                            );

        // The disabledChecker combines actionsActive with the count being at least maxAmmo,
        // written as a negated less-than test.
        var skyStrike = new PlayUIButton(
                                         backing,
                                         new[] { backing.airstrikeButton.gameObject },
                                         new[] { playerActions.y },
                                         disabledChecker: () => actionsActive.value && !(ammoCollectibles.value < maxAmmo)
                                        );

        skyStrike.onClick.subscribeWhileAlive(backing.gameObject, _ => {
                                                                    // Emptying the ref lets the subscription above see
                                                                    // 0, which redraws the bar empty and returns the
                                                                    // icon to its inactive color.
                                                                    ammoCollectibles.value = 0;

                                                                    Instantiate(backing.airstrikePrefab, parameters.car.body.transform.position,
                                                                                Quaternion.identity);
                                                                  });
      }
    }
  }
}
