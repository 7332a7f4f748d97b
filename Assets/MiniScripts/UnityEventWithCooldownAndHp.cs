/*
 * A code event that invokes a UnityEvent at most once per cooldown and skips it when the current
 * car's health is listed in notOnHp. The cooldown is measured on the chosen time scale.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.modules.code_events.Events;
using UnityEngine.Events;
using JetBrains.Annotations;
using Assets.Code.Screens;

namespace Assets.MiniScripts
{
    [AddComponentMenu("")]
    public class UnityEventWithCooldownAndHp : CodeEvent
    {
        [SerializeField]
        TimeScale timeScale = TimeScale.unscaled;

        [SerializeField]
        float cooldownSeconds = 1.5f;

        [SerializeField] 
        int[] notOnHp;

        [NotNull, SerializeField] 
        UnityEvent evt;

        float _savedTime;

        public override void onEvent()
        {
            // Derives the current car's health as a reactive Option, flattening the car option and
            // the car's health option into one value.
            IRxVal<Option<uint>> hpOfCar = PlayScreen.rxCarInstance.optFlatMap(car => car.healthOpt.map(a=>a.asVal).extract());
            if (timeScale.now() >= _savedTime + cooldownSeconds)
            {
                // The saved time is updated before the hp check, so a call blocked by hp still
                // restarts the cooldown.
                _savedTime = timeScale.now();
                
                // Array.IndexOf returns -1 when the value is absent, so a negative result means
                // this hp is not excluded.
                if (System.Array.IndexOf(notOnHp, (int) hpOfCar.value.get) < 0)
                {
                    evt.Invoke();
                }
            }
        }
    }
}
