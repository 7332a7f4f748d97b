/*
 * Shows a car's name and an instantiated car sprite prefab inside UI, loading the sprites
 * asynchronously. Setting a binding updates the name texts, and the sprite load runs only while
 * showCarSprite is true. The load priority follows showCarSprite and highPriority. Each result
 * destroys the previous sprite instance and toggles a loading indicator. layerOffsetRef sets the
 * sorting layer and sorting-order shift for every renderer of the current instance. All
 * subscriptions are made in Start and disposed in OnDestroy.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using AdvancedInspector;
using Assets.Code.Cars;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.dispose;
using TypeSafe;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Extensions.GameObjectExts;

namespace Assets.Code {
    public class CarSpritesDisplay : MonoBehaviour, IMB_Start, IMB_OnDestroy {
        [SerializeField, NotNull, Help(
             HelpType.Info,
             "Some displays do not show names. Others might have more than one name. " +
             "For example lockable car button can has different text styles for different states.")]
        private Text[] carNames;
        /// <summary>
        /// Values written to the request priority: high while shown with high priority, low while
        /// shown otherwise, off when hidden or discarded.
        /// </summary>
        private const int PRIORITY_HIGH = 2, PRIORITY_LOW = 1, PRIORITY_OFF = 0;

        [SerializeField] 
        private bool useIconOffset = true;
        [SerializeField, NotNull] 
        private Transform iconParent;
        [SerializeField, NotNull] 
        private UnityOptionGameObject loading;

        /// <summary>
        /// Set by setCar and read when a loaded sprite is placed; it multiplies both the position
        /// offset and the scale.
        /// </summary>
        private float scale;
        public readonly IRxRef<bool> showCarSprite = RxRef.a(false); 
        public readonly IRxRef<bool> highPriority = RxRef.a(true);
        
        /// <summary>
        /// The in-flight resource request, kept so its priority can be changed or dropped; none
        /// when nothing is loading.
        /// </summary>
        readonly IRxRef<Option<ResourceRequest>> request = RxRef.a(F.none<ResourceRequest>());
        readonly IRxRef<Option<CarBinding>> currentCarBinding = RxRef.a(F.none<CarBinding>());

        /// <summary>
        /// The scale is stored before the binding changes, so a load started by that change is
        /// placed with the new scale.
        /// </summary>
        public void setCar(CarBinding carBinding, float scale = 30) {
            this.scale = scale;
            currentCarBinding.value = carBinding.some();
        }

        readonly DisposableTracker tracker = new DisposableTracker();

        private readonly IRxRef<Option<CarSprites>> carSprites = RxRef.a(F.none<CarSprites>());
        public readonly IRxRef<LayerOffset> layerOffsetRef = RxRef.a(new LayerOffset(SRSortingLayers.Car, 0));
        /// <summary>
        /// Sorting-order shift currently applied to the instance's renderers, kept so the next
        /// change can undo it; reset to 0 when the instance is destroyed.
        /// </summary>
        private int currentSortingOrderOffset;

        public void Start() {
            setLoadingEnabled(false);
            tracker.track(currentCarBinding.subscribe(opt => {
                foreach (var carBinding in opt) {
                    foreach (var carName in carNames) carName.text = carBinding.iapData.defaultLanguageListing.title;
                }
            }));
            // Counts emissions reaching the request step. The second emission only yields
            // Left(true) without starting a load; every other emission discards the previous
            // request first.
            var requestNumber = 0;

            tracker.track(
                currentCarBinding.flatMap(opt =>
                    showCarSprite.map(b => b ? opt : F.none<CarBinding>())
                ).flatMap(opt => {
                    requestNumber++;
                    if (requestNumber == 2) 
                        return RxVal.cached(F.left<bool, CarSprites>(true));
                    else {
                        discardPreviousRequest();
                        foreach (var carBinding in opt) {
                            // Starting the load returns the Unity request, kept for priority
                            // control, and a future of the sprites.
                            var (rr, future) = carBinding.loadCarSpritesAsync();
                            request.value = rr.some();
                            // An empty option from the future maps to Left(true), which shows
                            // loading; a value maps to Right(sprites).
                            return future.toRxVal().map(
                                csOpt => csOpt.toRight(true)
                            );
                        }

                        // Reached only when the option is none (no binding or sprite hidden):
                        // nothing to show and not loading.
                        return RxVal.cached(F.left<bool, CarSprites>(false));
                    }
                }
                ).subscribe(either => {
                    // Every emission first destroys the existing instance, so switching cars,
                    // hiding or reloading removes the old sprite.
                    foreach (var _carSprites in carSprites.value) {
                        Destroy(_carSprites.gameObject);
                        carSprites.value = carSprites.value.none;
                        currentSortingOrderOffset = 0;
                    }

                    // Left carries the loading flag; a Right means loading is over.
                    var isLoading = either.fold(
                        l => l, _ => false
                    );
                    
                    setLoadingEnabled(isLoading);
                    foreach (var cs in either.rightValue) {
                        // The load is done, so its request is dropped and its priority set to off.
                        discardPreviousRequest();
                        var parent = iconParent ? iconParent : transform;

                        // Parenting with worldPositionStays false keeps the prefab's local values
                        // relative to the UI parent before they are set below.
                        var newCarSprites = Instantiate(cs);
                        newCarSprites.transform.SetParent(parent, false);
                        // Moves the instance and all its children to the UI layer.
                        newCarSprites.gameObject.setLayerRecursively((int) SRLayers.UI);
                        // Example: iconOffset (1, 0.5), scale 30 and iconScaleFactor 0.5 give
                        // local position (15, 7.5, 0); with useIconOffset off it stays at the
                        // origin.
                        newCarSprites.transform.localPosition = (useIconOffset ? (Vector3) newCarSprites.iconOffset : Vector3.zero) * scale * newCarSprites.iconScaleFactor;
                        newCarSprites.transform.localScale = Vector3.one * scale * newCarSprites.iconScaleFactor;

                        // This emits into the layer-offset subscription below, which applies the
                        // full current offset because the stored shift was reset to 0.
                        carSprites.value = newCarSprites.some();
                    }
                })
            );

            tracker.track(
                showCarSprite.zip(highPriority, request).subscribe(tpl => {
                    var (sprite, high, request) = tpl;
                    foreach (var r in request) r.priority = sprite ? (high ? PRIORITY_HIGH : PRIORITY_LOW) : PRIORITY_OFF;
                })
            );

            tracker.track(
                carSprites.zip(layerOffsetRef).subscribe(tpl => {
                    var (carSpritesOpt, layerOffset) = tpl;
                    foreach (var carSprite in carSpritesOpt) {
                        // Passing the shift already applied lets changeLayerOffset subtract it, so
                        // a new offset replaces the old one instead of adding to it.
                        changeLayerOffset(carSprite.gameObject, currentSortingOrderOffset, layerOffset);
                        currentSortingOrderOffset = layerOffset.sortingOrderOffset;
                    }
                })
            );
        }

        /// <summary>
        /// Static list reused to collect renderers without allocating; it is cleared after each
        /// use.
        /// </summary>
        static readonly List<Renderer> cache = new List<Renderer>();
        private static void changeLayerOffset(GameObject go, int previousSortingOrderOffset, LayerOffset layerOffset) {
            // ReSharper disable once AssignNullToNotNullAttribute
            go.GetComponentsInChildren(true, cache);
            var id = layerOffset.sortingLayerOverride.id;
            // Example: previous shift 3 and new shift 5 give +2, so a renderer at order 10 (base
            // 7) ends at 12.
            var sorting = -previousSortingOrderOffset + layerOffset.sortingOrderOffset;
            foreach (var r in cache) {
                r.sortingLayerID = id;
                r.sortingOrder += sorting;
            }
            cache.Clear();
        }

        private void discardPreviousRequest() {
            // Sets the old request's priority to off before clearing the stored request.
            foreach (var resourceRequest in request.value) resourceRequest.priority = PRIORITY_OFF;
            request.value = F.none<ResourceRequest>();
        }

        public void OnDestroy() => 
            tracker.Dispose();

        /// <summary>
        /// Pairs a sorting layer override with a sorting-order shift; equality compares the layer
        /// id and the shift.
        /// </summary>
        public struct LayerOffset : System.IEquatable<LayerOffset> {
            public readonly TypeSafe.SortingLayer sortingLayerOverride;
            public readonly int sortingOrderOffset;

            public LayerOffset(TypeSafe.SortingLayer sortingLayerOverride, int sortingOrderOffset) {
                this.sortingLayerOverride = sortingLayerOverride;
                this.sortingOrderOffset = sortingOrderOffset;
            }

            /// <summary>
            /// Returns false whenever this value's layer is null, even against an identical value.
            /// </summary>
            public bool Equals(LayerOffset other) => 
                !ReferenceEquals(sortingLayerOverride, null) &&
                sortingLayerOverride.id == other.sortingLayerOverride.id &&
                sortingOrderOffset == other.sortingOrderOffset;

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is LayerOffset && Equals((LayerOffset) obj);
            }

            public override int GetHashCode() {
                unchecked {
                    // A null layer hashes as 0; otherwise its hash is multiplied by 397 and XORed
                    // with the shift.
                    return (!ReferenceEquals(sortingLayerOverride, null) ? sortingLayerOverride.GetHashCode() : 0) * 397 ^ sortingOrderOffset;
                }
            }

            public static bool operator ==(LayerOffset left, LayerOffset right) => left.Equals(right);

            public static bool operator !=(LayerOffset left, LayerOffset right) => !left.Equals(right);
        }

        void setLoadingEnabled(bool enabled) {
            // Does nothing when no loading object is assigned.
            foreach (var loadingGo in loading.value) loadingGo.SetActive(enabled);
        }
    }
}
