/*
 * Scatters random prefabs along a Ferr2D path in Awake, stepping along each segment between
 * vertices (offset by this object's position) by random distances. Each spawned object gets a
 * random prefab, rotation and uniform scale, is parented here and pushed back in z by an amount
 * growing with its scale.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  class ParalaxGOSpawner: MonoBehaviour, IMB_Awake {
    [SerializeField] private Ferr2D_Path pathToSpawnOn;
    [SerializeField] private UnityEngine.GameObject[] objectPool;
    [SerializeField] private float spawnScaleFrom = 1f;
    [SerializeField] private float spawnScaleTo = 3f;
    [SerializeField] private float distanceMin = 2.5f;
    [SerializeField] private float distanceMax = 20f;
    [SerializeField] private float randomZoffsetTo = 2f;
    [SerializeField] private Vector3 randomRotationFrom;
    [SerializeField] private Vector3 randomRotationTo;
    
    public void Awake() {
      var currentPoint = (Vector2)transform.position;
      var isFirst = true;

      foreach (var point in pathToSpawnOn.pathVerts) {
        var endPoint = getWorldPosition(new Vector2(point.x, point.y));
        // The first vertex only sets the start point; spawning begins on the segment to the
        // second.
        if(isFirst) isFirst = false; else
          multipleSpawn(currentPoint, endPoint);
        currentPoint = endPoint;
      }
    }

    void multipleSpawn(Vector2 currentPoint, Vector2 endPoint) {
      var distance = Random.Range(distanceMin, distanceMax); 
      // Each step advances by the drawn distance, so with a 10-unit segment and draws 4 then 7,
      // one object lands at 4 and the loop ends because 6 < 7; leftover length is not carried into
      // the next segment.
      while ((endPoint - currentPoint).magnitude > distance) {
        var spawnPos = getSpawnPosition(currentPoint, endPoint, distance);
        spawnPos += currentPoint;
        spawn(spawnPos);
        currentPoint = spawnPos;
        distance = Random.Range(distanceMin, distanceMax);
      }
    }
    
    void spawn(Vector2 pos) {
      var obj = Instantiate(objectPool[Random.Range(0, objectPool.Length)], pos, 
        Quaternion.Euler(Random.Range(randomRotationFrom.x, randomRotationTo.x),
                         Random.Range(randomRotationFrom.y, randomRotationTo.y),
                         Random.Range(randomRotationFrom.z, randomRotationTo.z)));
      obj.transform.parent = transform;
      var random = Random.Range(spawnScaleFrom, spawnScaleTo);
      // calculateZOffset maps scale from spawnScaleFrom..spawnScaleTo onto 0..0.02, so scale 2
      // between 1 and 3 gives 0.01, before up to randomZoffsetTo more is added.
      obj.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, transform.position.z + calculateZOffset(random) + Random.Range(0,randomZoffsetTo));
      obj.transform.localScale = new Vector3(random, random, random);
    }

    float calculateZOffset(float scale) => 
      (scale - spawnScaleFrom) *  0.02f / 
      (spawnScaleTo - spawnScaleFrom);
    Vector2 getSpawnPosition(Vector2 curP, Vector2 endP, float distance) => (endP - curP).normalized * distance ;
    Vector2 getWorldPosition(Vector2 pos) => new Vector2(transform.position.x + pos.x, transform.position.y + pos.y);

  }
}
