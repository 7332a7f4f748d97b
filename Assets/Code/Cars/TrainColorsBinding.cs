/*
 * Materials for each train part type, applied to wagons.
 */
using UnityEngine;

namespace Assets.Code.Cars {
  public class TrainColorsBinding : MonoBehaviour {
    public Material wheels, wheelProtection, bigRoof, door, frame, halfWall, box, smallRoof, trunk;
  }
}
