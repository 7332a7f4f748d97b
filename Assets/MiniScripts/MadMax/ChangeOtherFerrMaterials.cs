/*
 * At Start, takes the terrain material of this object's Ferr2DT_PathTerrain and forces it onto
 * every terrain in the terrains array, so they all match this one.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.MadMax
{
  [RequireComponent(typeof (Ferr2DT_PathTerrain))]
  internal class ChangeOtherFerrMaterials : MonoBehaviour, IMB_Start
  {
    [SerializeField] private Ferr2DT_PathTerrain[] terrains;

    public void Start()
    {
      Ferr2DT_TerrainMaterial terrainMaterial = this.gameObject.GetComponent<Ferr2DT_PathTerrain>().TerrainMaterial;
      foreach (Ferr2DT_PathTerrain terrain in this.terrains)
      {
        terrain.ForceMaterial(terrainMaterial, false, false);
      }
    }
  }
}
