/*
 * Gives scene-level code small public methods that act on whatever play screen and car exist at
 * call time. Screen methods walk PlayScreen.instance; car methods read the current value of
 * rxCarInstance. The screen methods toggle controls and set or clear camera move, zoom and
 * zoom-speed overrides. The car methods handle wheel locks, materials, fades, health, losing and
 * dragon behaviour. When the target is missing, a method logs an error naming itself and its
 * argument and otherwise does nothing.
 */
using Assets.Code.Cars;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code {
    public class CarFunctions : MonoBehaviour {
        /// <summary>
        /// Read on every call, so each method sees the current car rather than one cached at
        /// startup.
        /// </summary>
        private static IRxVal<Option<BaseCar>> rxCarOpt { get { return Assets.Code.Screens.PlayScreen.rxCarInstance; } }
        private static Option<BaseCar> carOpt { get { return rxCarOpt.value; } }

        public void setControlsActive(bool active) {
            // The loop returns after the first value, so at most one screen is changed; it only
            // reaches the log when there is none.
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.setControlsActive(active, active, active);
                return;
            }

            logPlayScreenEmptyError($"{nameof(setControlsActive)}({active})");
        }

        public void lockWheelPositions(bool locked) {
            var carOption = carOpt;
            // Logging does not return; the loop below simply does nothing when no car is present.
            if (carOption.isNone) logNoCarError($"{nameof(lockWheelPositions)}({locked})");

            // Cars that are not BaseCarWithWheels are skipped silently, with no error logged.
            foreach (var car in carOption) (car as BaseCarWithWheels)?.lockWheelPositions(locked);
        }

        public void setMaterial(Material mat) {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(setMaterial)}({mat})");

            foreach (var car in carOption) car.setMaterial(mat);
        }

        public void restoreMaterial() {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(restoreMaterial)}()");

            foreach (var car in carOption) car.restoreMaterial();
        }

        public void gameOver() {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(gameOver)}()");

            // Sets the same lost flag that Car sets when it stays flipped without moving.
            foreach (var car in carOption) car.lost = true;
        }

        /// <summary>
        /// Example message: "CarFunctions(Obj) - setHealth(5): car does not have HP!".
        /// </summary>
        private void logError(string prefix, string error) { Log.error($"{nameof(CarFunctions)}({name}) - {prefix}: {error}"); }

        private void logNoCarError(string prefix) { logError(prefix, "no car instance found!"); }
        
        private void logNoCarHpError(string prefix) { logError(prefix, "car does not have HP!"); }

        private void logPlayScreenEmptyError(string prefix) { logError(prefix, $"{nameof(PlayScreen)} is empty!"); }

        public void setCameraMove(bool move) {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.moveCamera = move;
                return;
            }

            logPlayScreenEmptyError($"{nameof(setCameraMove)}({move})");
        }

        public void setCameraMoveSpeed(float speed) {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                // A Some value overrides the screen's camera speed; resetCameraMoveSpeed clears it
                // back to none.
                level.customCameraMoveSpeed = speed.some();
                return;
            }

            logPlayScreenEmptyError($"{nameof(setCameraMoveSpeed)}({speed})");
        }

        public void resetCameraMoveSpeed() {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.customCameraMoveSpeed = F.none<float>();
                return;
            }

            logPlayScreenEmptyError(nameof(resetCameraMoveSpeed));
        }

        public void setCameraZoom(float value) {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.customCameraZoom = value.some();
                return;
            }

            logPlayScreenEmptyError($"{nameof(setCameraZoom)}({value})");
        }

        public void resetCameraZoom() {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.customCameraZoom = F.none<float>();
                return;
            }

            logPlayScreenEmptyError($"{nameof(resetCameraZoom)}");
        }

        public void setCameraZoomSpeed(float value) {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.customCameraZoomSpeed = value.some();
                return;
            }

            logPlayScreenEmptyError($"{nameof(setCameraZoomSpeed)}({value})");
        }

        public void resetCameraZoomSpeed() {
            foreach (var level in Assets.Code.Screens.PlayScreen.instance) {
                level.customCameraZoomSpeed = F.none<float>();
                return;
            }

            logPlayScreenEmptyError($"{nameof(resetCameraZoomSpeed)}");
        }

        public void fadeOut(float time) {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(fadeOut)}({time})");

            foreach (var car in carOption) car.carSprites.fadeOut(time);
        }

        public void fadeIn(float time) {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(fadeIn)}({time})");

            foreach (var car in carOption) car.carSprites.fadeIn(time);
        }

        public void setHealth(int hp) {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(setHealth)}({hp})");

            foreach (var car in carOption) {
                var health = car.healthOpt;
                if (health.isNone) logNoCarHpError($"{nameof(setHealth)}({hp})");

                // Writes the value directly, with no maxHealth cap, unlike addHealth.
                foreach (var hp_ in health) hp_.value = (uint)hp;
            }
        }

        public void addHealth(int hp) {
            var carOption = carOpt;
            if (carOption.isNone) logNoCarError($"{nameof(addHealth)}({hp})");

            foreach (var car in carOption) {
                var health = car.healthOpt;
                if (health.isNone) logNoCarHpError($"{nameof(addHealth)}({hp})");

                foreach (var hp_ in health) {
                    var v = hp_.value;
                    // addClamped combines the stored value with the signed hp amount.
                    v = v.addClamped(hp);
                    // Caps at maxHealth only when the car has one; a result of 7 with a maximum of
                    // 5 stores 5.
                    foreach (var maxHealth in car.maxHealthOpt) if(v > maxHealth) v = maxHealth;
                    hp_.value = v;
                }
            }
        }
        
        public void setDragonActive(bool active) {
            // A car that is not a DragonCar counts as missing and logs the no-car error.
            var dCarOpt = carOpt.flatMap(car => F.opt(car as DragonCar));
            if (dCarOpt.isNone) logNoCarError($"{nameof(setDragonActive)}({active})");
            foreach (var dCar in dCarOpt) {
                dCar.setMovingActive(active);
            }
        }

        public void setDragonShootingActive(bool active) {
            var dCarOpt = carOpt.flatMap(car => F.opt(car as DragonCar));
            if (dCarOpt.isNone) logNoCarError($"{nameof(setDragonShootingActive)}({active})");
            foreach (var dCar in dCarOpt) {
                dCar.setShootingActive(active);
            }
        }
    }
}
