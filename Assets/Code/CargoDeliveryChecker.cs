/*
 * Reports whether cargo is present by checking, on every read of hasCargo, whether any 2D collider
 * overlapping a circle at checkCenter with radius checkRadius has cargoTag. It also exposes a
 * read-only coin multiplier for failed deliveries.
 */
using System.Linq;
using AdvancedInspector;
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;


namespace Assets.Code {
    [AdvancedInspector(true)]
    public class CargoDeliveryChecker : MonoBehaviour, IMB_OnDrawGizmosSelected {

        [SerializeField] private float _coinMultiplierOnFailure = 0.1f ;
        public float coinMultiplierOnFailure { get { return _coinMultiplierOnFailure; } }

        [SerializeField] Transform checkCenter;
        [SerializeField] float checkRadius;
        [SerializeField, TextField(TextFieldType.Tag)] string cargoTag;

        [Inspect, ReadOnly]
        public bool hasCargo {
            get {
                // Each read allocates a new collider array, and an empty circle gives false.
                return Physics2D.OverlapCircleAll(checkCenter.position, checkRadius).Any(c => c.gameObject.CompareTag(cargoTag));
            }
        }

        public void OnDrawGizmosSelected() {
        }
    }
}
