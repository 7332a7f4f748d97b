/*
 * Spins this object at a constant rate chosen once in Start: each axis gets a random speed in
 * degrees per second between startRotation and endRotation, applied every frame in the chosen
 * space, so a z of 90 gives a quarter turn each second.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class RandomRotateAnimation : MonoBehaviour, IMB_Update, IMB_Start {
    [SerializeField] private Vector3 startRotation;
    [SerializeField] private Vector3 endRotation;
    [SerializeField] private Space space = Space.Self; 
    
    private Vector3 rotation;

    public void Start() {
      rotation = new Vector3(Random.Range(startRotation.x, endRotation.x),
                             Random.Range(startRotation.y, endRotation.y),
                             Random.Range(startRotation.z, endRotation.z));
    }

    public void Update() {
      transform.Rotate(rotation * Time.deltaTime, space);
    }
  }
}
