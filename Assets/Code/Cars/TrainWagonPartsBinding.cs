/*
 * Recolours wagon sprites to match the chosen car sprites. paintTrainWagonParts looks for a
 * TrainColorsBinding on the car sprites or their children and assigns each material to the
 * renderer group of the same part. Without one it logs an error and leaves every material
 * unchanged.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Cars {

  public class TrainWagonPartsBinding : MonoBehaviour {
    [NotNull] public SpriteRenderer[] wheels, wheelProtection, bigRoof, door, frame, halfWall, box, smallRoof, trunk;

    public void paintTrainWagonParts(CarSprites carSprites) {
      // GetComponentInChildren also checks the car sprites object itself, not only its children.
      var trainColors = F.opt(carSprites.gameObject.GetComponentInChildren<TrainColorsBinding>());

      if (trainColors.isSome) {
        var binding = trainColors.get;
        setMaterials(bigRoof, binding.bigRoof);
        setMaterials(box, binding.box);
        setMaterials(door, binding.door);
        setMaterials(frame, binding.frame);
        setMaterials(halfWall, binding.halfWall);
        setMaterials(smallRoof, binding.smallRoof);
        setMaterials(trunk, binding.trunk);
        setMaterials(wheelProtection, binding.wheelProtection);
        setMaterials(wheels, binding.wheels);
      }
      else {
        if (Log.isError)
          Log.error(nameof(TrainColorsBinding) + " is not found on " + nameof(CarSprites));
      }
    }

    static void setMaterials(IEnumerable<SpriteRenderer> renderers, Material material) {
      // An empty renderer group is skipped without error.
      foreach (var renderer in renderers) renderer.material = material;
    }
  }
}
