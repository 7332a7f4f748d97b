using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code {
  public class CarAudio : MonoBehaviour, IMB_Update {
    public SoundInfo startEngine;
    
    /// <summary>
    /// main sound when car is driving
    /// </summary>
    public AudioClip audioClip;
    public float audioDelay;

    /// <summary>
    /// Volume modifier. Car audios can set priority
    /// to avoid noise issues.
    /// </summary>
    public float volume = 1;
    public float initialPitch = 0.8f;
    /// <summary>
    /// Pitch increment per velocity unit
    /// </summary>
    public float speedPitch = 0.05f;
    public float maxPitch = 3;

    public bool onlyOnTouch;
    public float touchFadeSpeed = 1;
    
    protected BaseCar car;
    protected AudioSource audio;
    
    protected float volumeMultiplier = 1;
    
    public void init(BaseCar car, AudioMixerGroup carAudioGroup) {
      this.car = car;

      audio = gameObject.AddComponent<AudioSource>();
      audio.clip = audioClip;
      audio.loop = true;
      audio.volume = volume * volumeMultiplier;
      audio.outputAudioMixerGroup = carAudioGroup;
      
      Settings.soundsEnabled.subscribeWhileAlive(
          gameObject,
          enabled => volumeMultiplier = enabled ? 1 : 0
      );
      
      // Schedule audio
      audio.PlayScheduled(AudioSettings.dspTime + audioDelay);

      // The start sound only plays if sounds are on at init time.
      if (Settings.soundsEnabled.value && startEngine) {
        var source = startEngine.play();
        source.outputAudioMixerGroup = carAudioGroup;
      }
    }

    bool goForward = false;
  
    /// <summary>
    /// Stored from the physics step and read in Update for pitch.
    /// </summary>
    public virtual void fixedUpdate(bool goForward) {
      this.goForward = goForward;
    }
    
    public virtual void Update() {
      recalculateVolume();
    }

    protected void recalculateVolume() {
      if (car == null) return;
      var velocity = car.body.velocity.magnitude;
      
      // Pitch change based on velocity
      audio.pitch = initialPitch + (goForward ? velocity * speedPitch : 0);
      if (audio.pitch > maxPitch) audio.pitch = maxPitch;

      var carWithWheels = car as BaseCarWithWheels;
      if (onlyOnTouch && carWithWheels != null) {
        var newVol = 0f;
        // Any layer counts as touching.
        if (carWithWheels.leftWheel.IsTouchingLayers() ||
            carWithWheels.rightWheel.IsTouchingLayers()
        ) {
          newVol = volume;
        }

        // Fades toward full volume while either wheel touches something and toward 0 otherwise, at
        // rate touchFadeSpeed per second. When sounds are off the multiplier is 0, so the volume
        // drops to 0 at once.
        audio.volume = volumeMultiplier * Mathf.Lerp(
          audio.volume,
          newVol,
          Time.deltaTime * touchFadeSpeed
        );
      }
      else {
        audio.volume = volume * volumeMultiplier;
      }
    }

    /// <summary>
    /// Changes audio clip. Restarts if new audio clip is diferent than 
    /// last one or forceRestart is true. This is used if we have some
    /// loop with a in-between sound that needs to play from the start.
    /// </summary>
    /// <param name="clip"> New Audio clip</param>
    /// <param name="forceRestart">Set to false if you dont want this to play from the start even if audio clip is diferent.</param>
    public void changeAudioClip(AudioClip clip, bool forceRestart = true) {
      var oldClip = audio.clip;
      audio.clip = clip;
      // Play restarts the clip from the beginning.
      if (oldClip != clip || forceRestart)
        audio.Play();
      recalculateVolume();
    }
  }
}
