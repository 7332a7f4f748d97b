/*
 * Switches an enemy car's speed settings according to how far it is ahead of the player car along
 * x. Awake starts from the first config and subscribes, so each value the current element takes
 * applies its parameters and invokes onActivate. On each physics step, FixedUpdate selects the
 * config whose range contains the distance. An empty configs array makes the component destroy
 * itself.
 */
using System;
using Assets.Code.Cars;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(Car))]
  public class EnemySpeedByDistance : MonoBehaviour, IMB_Awake, IMB_FixedUpdate {
    [SerializeField] SpeedConfigElement[] configs;

    Car car;
    IRxRef<SpeedConfigElement> currentElement;

    public void Awake() {
      if (configs.isEmpty()) {
        Log.warn($"{nameof(EnemySpeedByDistance)} for game object '{name}' " + 
                 $"has 0 configurations, destroying self!");
        Destroy(this);
      }
      else {
        car = GetComponent<Car>();
        currentElement = RxRef.a(configs[0]);
        currentElement.subscribe(sce => {
          sce.parameters.apply(car);
          sce.onActivate.Invoke();
        });
      }
    }

    public void FixedUpdate() {
      foreach (var car in PlayScreen.carInstance) {
        var pos = car.body.transform.position.x;
        // The distance is positive when the enemy is ahead: an enemy at x 30 and a player at 20
        // give 10, which picks a config with minDist ≤ 10 < maxDist. The first match in array
        // order wins; with no match, the current config stays.
        var distanceToPlayer = this.car.body.position.x - pos;
        foreach (var config in configs) {
          if (distanceToPlayer >= config.minDist && distanceToPlayer < config.maxDist) {
            currentElement.value = config;
            break;
          }
        }
      }
    }

    [Serializable, UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    class SpeedConfigElement {
      public float minDist;
      public float maxDist;
      public CarSpeedParameters parameters;
      public UnityEvent onActivate;
    }
  }
}
