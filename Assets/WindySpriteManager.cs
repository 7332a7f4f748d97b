/*
 * Each frame, copies the inspector wind settings into the shared default windy material, using
 * shader property IDs looked up once in Awake. The static instance points at the most recently
 * awakened manager.
 */
using UnityEngine;

namespace Assets {
  public class WindySpriteManager : MonoBehaviour {
    public static WindySpriteManager instance;

    public float speed = 3f;
    public float constantStrength = 0f;
    public float sideWave = 1f;
    public float amplitude = 1f;
    public Vector3 windDirection = new Vector3(1, 0, 0);

    private int idSpeed;
    private int idConstantStrength;
    private int idSideWave;
    private int idAmplitude;
    private int idWindDirection;

    void Awake() {
      instance = this;
      idSpeed = Shader.PropertyToID("_speed");
      idConstantStrength = Shader.PropertyToID("_constantStrength");
      idSideWave = Shader.PropertyToID("_sideWave");
      idAmplitude = Shader.PropertyToID("_amplitude");
      idWindDirection = Shader.PropertyToID("_windDirection");
    }

    void Update() {
      // The material is shared, so these values reach every renderer that uses it.
      var material = WindySpriteHelper.getDefaultMaterial();
      material.SetFloat(idSpeed, speed);
      material.SetFloat(idConstantStrength, constantStrength);
      material.SetFloat(idSideWave, sideWave);
      material.SetFloat(idAmplitude, amplitude);
      material.SetVector(idWindDirection, windDirection);
    }
  }
}
