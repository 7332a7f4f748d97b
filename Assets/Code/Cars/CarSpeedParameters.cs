/*
 * Snapshot of a car's six speed-related tuning values. The constructor copies them from a Car and
 * apply writes them back, so tuning can be serialized and restored later.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Cars {
  [Serializable]
  public class CarSpeedParameters {
    [SerializeField] float maxSpeed;
    [SerializeField] float wheelSpeed;
    [SerializeField] float wheelForce;
    [SerializeField] float forceRight;
    [SerializeField] float rotationForce;
    [SerializeField] Vector2 relativeForce;

    public CarSpeedParameters(Car car) {
      maxSpeed = car.maxSpeed;
      wheelSpeed = car.wheelSpeed;
      wheelForce = car.wheelForce;
      forceRight = car.forceRight;
      rotationForce = car.rotationForce;
      relativeForce = car.relativeForce;
    }

    /// <summary>
    /// Writes back every field that the constructor read, so a snapshot taken from one car can also
    /// be applied to another.
    /// </summary>
    public void apply(Car car) {
      car.maxSpeed = maxSpeed;
      car.wheelSpeed = wheelSpeed;
      car.wheelForce = wheelForce;
      car.forceRight = forceRight;
      car.rotationForce = rotationForce;
      car.relativeForce = relativeForce;
    }
  }
}
