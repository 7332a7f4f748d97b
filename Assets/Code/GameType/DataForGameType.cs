/*
 * Base component holding per-game-type settings such as loading visuals, audio, worlds, car
 * groups, default cars, prefabs and purchases. allIAPs gathers the purchases into one labelled
 * sequence: first the game-level IAPs, then one per world, then one per car when car unlocking is
 * on. Subclasses override it to append their own purchases. OnValidate forwards editor validation
 * to the game-level IAPs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.UI;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using Debug = UnityEngine.Debug;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Utilities.ArrayUtils;

namespace Assets.Code.GameType {
  /** Contains data specific to a game type such as FKR, Pony. **/
  public abstract class DataForGameType : MonoBehaviour, IMB_OnValidate {
    public Sprite loadingText;

    [AdvancedInspector.Help(AdvancedInspector.HelpType.None, "Outline Color is not used")]
    public GraphicStyle loadingStyle;

    [FormerlySerializedAs("backgrounAudioVolume")]
    public float backgroundAudioVolume = 1;

    [FormerlySerializedAs("iaps")] public GameIAPs gameIAPs;
    [NotNull, NonEmpty] public WorldBinding[] worlds;
    [NotNull] public AudioClip backgroundAudio;

    const string GROUP_OPTIONAL = "Optional";

    [AdvancedInspector.Group(GROUP_OPTIONAL)] [SerializeField]
    SoundModule _voiceOver = default;

    public Option<SoundModule> voiceOver => F.opt(_voiceOver);

    [AdvancedInspector.Group(GROUP_OPTIONAL)] [SerializeField]
    LogoUIBinding _logoUiPrefab = default;

    public Option<LogoUIBinding> logoUiPrefab => F.opt(_logoUiPrefab);
    
    public GamePrefabs gamePrefabs;
    
    [NotNull, NonEmpty] public CarsGroup[] availableCarGroups;

    public DefaultCarsType defaultCarsType;
    public enum DefaultCarsType {
      FIRST_WORLD_AND_ADDITIONAL,
      ADDITIONAL_ONLY
    }

    public TryMoreGamesLORVARELModule tryMoreGamesLORVARELModule;
    [SerializeField, NotNull]
    CarBinding[] _additionalDefaultCars = null;
    public CarBinding[] additionalDefaultCars => ArrayUtils.ensureNotNull(_additionalDefaultCars);

    public UnityOptionGGPromotion greedyGamePromotion;

    public void OnValidate() {
      gameIAPs.OnValidate();
    }

    /// <summary>
    /// The result is a lazy LINQ chain, so worlds and car groups are read when a caller enumerates
    /// it, not when this method returns. Each label is the item's inspector path, e.g. the second
    /// world is "worlds[1]".
    /// </summary>
    public virtual IEnumerable<UnvalidatedIAP> allIAPs() {
      var worldIaps = worlds.Select((w, idx) =>
        new UnvalidatedIAP($"{nameof(worlds)}[{idx}]", w.iapData)
      );

      // Car labels nest both indices: car 2 of group 0 becomes "availableCarGroups[0].cars[2]".
      // With IAPOptions.useUnlockCar false, no car purchase is included.
      var carIaps =
        IAPOptions.useUnlockCar
          ? availableCarGroups.SelectMany((group, id) =>
            group.cars.Select((car, idx) =>
              new UnvalidatedIAP($"{nameof(availableCarGroups)}[{id}].{nameof(CarsGroup.cars)}[{idx}]", car.iapData)
            )
          )
          : Enumerable.Empty<UnvalidatedIAP>();

      return gameIAPs.all.Concat(worldIaps).Concat(carIaps);
    }
  }
}
