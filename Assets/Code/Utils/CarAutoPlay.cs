/*
 * Drives a car with no player attached. Start initialises the car on level 0 with no HP and no
 * binding data, and sets finished once the finish trigger fires. On each physics step the car
 * accelerates forward while go is true, and uses DriveMode.Nothing otherwise.
 */
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine.Serialization;

namespace Assets.Code.Utils {
  public class CarAutoPlay : UnityEngine.MonoBehaviour, 
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_Start, 
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_FixedUpdate {
    /// <summary>
    /// Keeps values serialised under the old field name boat.
    /// </summary>
    [FormerlySerializedAs("boat")]
    public BaseCar car;
    public bool go;
    
    readonly IRxRef<bool> _finished = RxRef.a(false);

    public IRxVal<bool> finished => _finished;

    public void Start() {
      car.init(false, Option<WorldBinding.PlayerHp>.None, Option<System.Tpl<CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>>.None, 
        new LevelNumber(0));
      car.finishTrigger.subscribe(_ => _finished.value = true);
    }
    
    public void FixedUpdate() {
      car.updatePhysics(go ? BaseCar.DriveMode.AccelerateForward : BaseCar.DriveMode.Nothing, 0f);
    }
    
    public void setGo(bool go) {
      this.go = go;
    }
    
  }
}
