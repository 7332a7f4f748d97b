/*
 * Holds one world's configuration as a Unity component: save and analytics prefix, scene naming,
 * level layout, UI prefabs and styles, cars, camera, audio, achievements and player health. When
 * levelsFromBlocks has a value, the level count and scene names come from its block layout.
 * Otherwise they come from _numberOfLevels and from labels built as "{sceneName} Level {n}".
 * Achievement entries only get their level numbers in init, and only in advanced mode, so init
 * must run before getAchievements can match anything. OnValidate forwards validation to iapData
 * and keeps carSpriteTypes from being null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using Assets.Code.Cars;
using Assets.Code.Daily;
using Assets.Code.GamePlugins;
using Assets.Code.Models;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.PlayUI;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Assets.Code {
  [AdvancedInspector(true)]
  public class WorldBinding : MonoBehaviour, IMB_OnValidate {
    const string GROUP_SOUNDS = "Sounds";

    [SerializeField, Inspect(InspectorLevel.Advanced),
     Help(HelpType.Error, "This should never be changed after first release.")]
    string _prefix;
    [Inspect, ReadOnly,
     Help(HelpType.Info, "Prefix can be edited in advanced mode.\nIt is used in analytics and playerPrefs.")]
    public string prefix => _prefix;

    [SerializeField] bool useCustomSceneName;
    bool customSceneNameEnabled => useCustomSceneName;
    [SerializeField, Inspect("customSceneNameEnabled")]
    string _sceneName;
    /// <summary>
    /// Falls back to prefix unless useCustomSceneName is on; it is the base text of every generated
    /// level label.
    /// </summary>
    [Inspect, ReadOnly] public string sceneName => useCustomSceneName ? _sceneName : prefix;

    public LevelsFromBlocksOpt levelsFromBlocks;

    [SerializeField]
    bool useTiltControlsColor = true;

    public WorldCarType[] carSpriteTypes;

    public bool tiltControlsColorsBeingUsed => useTiltControlsColor;

    public PermanentIAP iapData;

    [SerializeField, NotNull] NotificationTextsLists localNotificationTexts;

    /// <summary>
    /// Each read calls randomLocalNotificationText again with the two fixed strings, and the result
    /// is not cached.
    /// </summary>
    public NotificationTexts notificationTexts =>
      localNotificationTexts.randomLocalNotificationText(
        "New world unlocked!", "Click on me and see it now."
      );

    public LevelFinishedScreenBase finishScreenPrefab;
    public LevelSelectScreen levelSelectScreenPrefab;
    public CarSelectScreenBase carSelectScreenPrefab;
    public PlayUI playUIPrefab;

    [FormerlySerializedAs("worldTextStyle")] public GraphicStyle worldButtonTextStyle;
    [FormerlySerializedAs("levelButtonStyle")]
    [FormerlySerializedAs("LBTextStyle")]
    [FormerlySerializedAs("LevelNumberStyle")]
    public GraphicStyle levelNumberStyle;
    public Color backgroundImageColorInMenu = Color.white;

    [FormerlySerializedAs("lockColor")]
    public Color worldButtonLockEffectColor;
    [SerializeField, Inspect("tiltControlsColorsBeingUsed")]
    public Color tiltControlsColor;

    public UnityOptionGraphicStyle tricksGraphicStyleOpt;

    public WorldBackgroundBinding backgroundEither;

    public Sprite levelButtonImage;
    public Sprite worldButton;
    public Sprite playIcon;
    /// <summary>
    /// Unity's object truth test treats an unassigned or destroyed sprite as false, so playIcon is
    /// used in both cases.
    /// </summary>
    public Sprite worldSelectPlayIcon => optionalPlayIconWorldSelect ? optionalPlayIconWorldSelect : playIcon;
    public Sprite optionalPlayIconWorldSelect;

    public Sprite lockIcon;

    [Header("Optional")]
    public Sprite lockIconLevelSelect;

    public Ferr2DT_TerrainMaterial terrain;

    [SerializeField, NonEmpty]    Assets.Code.Cars.CarBinding[] _cars;
    /// <summary>
    /// Range limits inspector input to 1..12; UnlockedCarsInWorld exposes it unchanged.
    /// </summary>
    [Range(1, 12), SerializeField] int unlockedCars = 4; // Number of unlocked cars
    public Assets.Code.Cars.CarBinding[] cars => _cars;
    public int UnlockedCarsInWorld { get { return unlockedCars; } }

    [FormerlySerializedAs("customCar")]
    public BaseCar carPhysics;
    public float gravity = -15f;

    public float carZ;
    public Vector3 cameraOffset { get { return _cameraOffset; } }
    public Vector3 menuCameraPosition { get { return _menuCameraPosition; } }
    public float initialCameraZoom = -28.3f;
    public float cameraSpeedZoom = 0.3f;
    // How fast does camera respond to zoom changes
    public float cameraZoomChangeSpeed = 5.0f;
    // How fast does camera move toward car position changes
    public float cameraMoveChangeSpeed = 100000f;
    public float cameraFarClip = 1210.0f;
    public bool enableCameraShake = true;
    public enum CameraSpeedZoomMode { Normal, OnlyX }
    public CameraSpeedZoomMode cameraSpeedZoomMode;

    [Group(GROUP_SOUNDS)]
    public UnityEngine.Audio.AudioMixerGroup backgroundAudioGroup;

    [Group(GROUP_SOUNDS), SerializeField]
    AudioMixerSnapshot _defaultAMSnapshot;
    public Option<AudioMixerSnapshot> defaultAMSnapshot => F.opt(_defaultAMSnapshot);

    [Group(GROUP_SOUNDS)]
    public UnityOptionAudioClip backgroundMusic;

    public enum AchievementType {
      TIME, STAR, BACKFLIPS, FRONTFLIPS
    }

    [Serializable, AdvancedInspector(true)]
    public class Achievment {
      public AchievementType type;

      /// <summary>
      /// STAR achievements carry no number, so value is hidden in the inspector and left out of
      /// ToString: TIME with 30 prints "[TIME: 30]", while STAR prints "[STAR]".
      /// </summary>
      bool hasValue { get { return type != AchievementType.STAR; } }
      [Inspect("hasValue")]
      public int value;

      public override string ToString() {
        var extraValue = hasValue ? String.Format(": {0}", value) : "";
        return String.Format("[{0}{1}]", type, extraValue);
      }

      /// <summary>
      /// A plural "s" is added only when value &gt; 1, so 1 gives "Do 1 Backflip" and 3 gives "Do 3
      /// Backflips". TIME formatting is delegated to LevelFinishedScreenAdvanced.Init.timeFormat.
      /// An enum value outside the four cases throws.
      /// </summary>
      public string description() {
        var s = value > 1 ? "s" : "";
        switch (type) {
        case AchievementType.TIME:
          return
            String.Format(
              "Complete level in {0}",
              LevelFinishedScreenAdvanced.Init.timeFormat(value, false)
            );
        case AchievementType.STAR:
          return "Find special star";
        case AchievementType.BACKFLIPS:
          return String.Format("Do {0} Backflip{1}", value, s);
        case AchievementType.FRONTFLIPS:
          return String.Format("Do {0} Frontflip{1}", value, s);
        default:
          throw new ArgumentOutOfRangeException();
        }
      }
    }

    [Serializable, ExpandableAttribute(AlwaysExpanded = true)]
    public class LevelAchievments {
      [DisplayAsParent] public RuntimeSceneRef sceneRef;
      /// <summary>
      /// Stays -2 until init runs; parsing only yields -1 for an empty scene name, so -2 marks an
      /// entry that was never initialised.
      /// </summary>
      public LevelNumber levelNumber { get; set; } = new LevelNumber(-2);

      [DisplayAsParent(false)]
      public Achievment achievement1 = new Achievment();
      [DisplayAsParent(false)]
      public Achievment achievement2 = new Achievment();

      public void init() {
        levelNumber = parseLevelNumber();
      }

      /// <summary>
      /// Uses the last space-separated token of the scene name, so "Desert Level 7" gives 7.
      /// int.Parse throws if that token is not an integer.
      /// </summary>
      LevelNumber parseLevelNumber() {
        return new LevelNumber(
          sceneRef.sceneName.isEmpty() ? -1 : int.Parse(sceneRef.sceneName.Split(' ').Last())
        );
      }

      public override string ToString() {
        // Parses again instead of reading levelNumber, so the printed number is right even before
        // init.
        return String.Format("Level: [{0}], 1: {1}, 2: {2}", parseLevelNumber(), achievement1, achievement2);
      }
    }

    // Achievements are optional; If achievements aren't populated no achievemnets gained.
    [Inspect("isAdvanced"), SerializeField]
    List<LevelAchievments> achievements;
    /// <summary>
    /// Matches the entry whose parsed number equals the level's value plus levelIndexOffset; with
    /// offset 12, level 3 looks for the scene ending in 15. With no match it logs a warning and
    /// returns a new entry holding two default Achievment objects.
    /// </summary>
    public LevelAchievments getAchievements(LevelId levelId) {
      return achievements.find(a => a.levelNumber.value == ((LevelNumber) levelId).value + levelIndexOffset).getOrElse(() => {
        if (Log.isWarn) Log.warn($"No achievements for {levelId}!");
        return new LevelAchievments();
      });
    }
    /// <summary>
    /// The offset is added here too, so with sceneName "Desert" and offset 12, level 1 becomes
    /// "Desert Level 13".
    /// </summary>
    public string getLevelLabel(LevelNumber level) {
      return $"{sceneName} Level {level.value + levelIndexOffset}";
    }
    public List<string> getAllLevelLabels() {
      var list = new List<string>(); 
      // Levels run from 1 to numberOfLevels inclusive; a count of 0 gives an empty list.
      for (int i = 1; i <= numberOfLevels; i++) {
        list.Add(getLevelLabel(new LevelNumber(i)));
      }
      return list;
    }
    /// <summary>
    /// With a block layout, gathers every block scene from every level, adds worldDataScene, and
    /// removes duplicate names. Without one, it returns the generated level labels instead.
    /// </summary>
    public IEnumerable<string> getAllSceneNames() {
      return levelsFromBlocks.value.map(
        lb => (
          lb.levels
            .SelectMany(l => l.blocks.Select(b => b.scene))
            .Concat(lb.worldDataScene)
            .Select(sceneRef => sceneRef.sceneName)
            .Distinct()
        )
      ).getOrElse(getAllLevelLabels);
    }

    /// <summary>
    /// Shifts local level numbers (1..numberOfLevels) onto the numbers used in scene names and
    /// achievement entries.
    /// </summary>
    [SerializeField] int levelIndexOffset;
    [SerializeField, FormerlySerializedAs("numberOfLevels")] int _numberOfLevels = 12;
    /// <summary>
    /// With a block layout this is the length of its levels array and _numberOfLevels is ignored.
    /// </summary>
    public int numberOfLevels => levelsFromBlocks.value.map(
      lb => lb.levels.Length
    ).getOrElse(_numberOfLevels);
    /// <summary>
    /// Used as the inspector condition for achievements, and also decides whether init parses them.
    /// </summary>
    bool isAdvanced => advancedMode;
    public bool advancedMode;

    public bool alwaysUnlocked;

    [SerializeField, HelpAttribute(
      HelpType.Info, "If this is set, players have health in game."
    )]
    UnityOptionInt _playerStartingHp;
    /// <summary>
    /// The max HP field is only shown once a starting HP is set.
    /// </summary>
    bool displayMaxHp => _playerStartingHp.isSome;
    [SerializeField, Inspect("displayMaxHp")]
    UnityOptionInt _playerMaxHp;
    public struct PlayerHp {
      public uint hp; public Option<uint> maxHP;
      public PlayerHp(uint hp, Option<uint> maxHp) { this.hp = hp; maxHP = maxHp; }
    }
    /// <summary>
    /// None when no starting HP is set. Values below 1 are logged as an error and raised to 1, so 0
    /// or -5 both give hp 1. maxHP is None unless _playerMaxHp has a value.
    /// </summary>
    public Option<PlayerHp> playerStartingHp {
      get {
        return _playerStartingHp.value.map(_hp => {
          var hp = _hp;
          if (hp < 1) {
            if (Log.isError) Log.error($"{"playerStartingHp"} for {name} is less than 1!");
            hp = 1;
          }
          return new PlayerHp((uint) hp, _playerMaxHp.value.map(i => (uint) i));
        });
      }
    }

    #region Editor

    /// <summary>
    /// Inspector button that logs the world's name with the title of iapData's default language
    /// listing.
    /// </summary>
    [Inspect, JetBrains.Annotations.UsedImplicitly] void inspectorPrintTitleToConsole() {
      Log.info($"world: {name}, title: {iapData.defaultLanguageListing.title}");
    }

    #endregion

    /// <summary>
    /// Outside advanced mode every entry keeps levelNumber -2, so getAchievements finds nothing and
    /// warns on each call.
    /// </summary>
    public void init() {
      if (isAdvanced)
        foreach (var a in achievements) a.init();
    }

    public void OnValidate() {
      iapData.onValidate();
      // Replaces a null or zero-length array with a single default element.
      if ((carSpriteTypes?.Length ?? 0) == 0) carSpriteTypes = new WorldCarType[1];
    }

    [SerializeField]
    Vector3 _cameraOffset = new Vector3(7, 0, 0);

    [SerializeField]
    Vector3 _menuCameraPosition = new Vector3(0f, 0, -20);

    #region Nested Types

    [Serializable]
    public class LevelsFromBlocksOpt : UnityOption<LevelsFromBlocks> {}

    [Serializable]
    public class LevelFromBlocks {
      [ExpandableAttribute(AlwaysExpanded = true), Collection(AlwaysExpanded = true)]
      public BlockData[] blocks;

      LevelFromBlocks() {}

      /// <summary>
      /// Code outside the class must supply blocks; the private parameterless constructor is left
      /// for serialization.
      /// </summary>
      public LevelFromBlocks(BlockData[] blocks) {
        this.blocks = blocks;
      }

      [Serializable]
      public class BlockData {
        [ExpandableAttribute(AlwaysExpanded = true)]
        public RuntimeSceneRef scene;
        public Vector2 offset;

        BlockData() {}

        /// <summary>
        /// offset defaults to the zero vector when omitted.
        /// </summary>
        public BlockData(RuntimeSceneRef scene, Vector2 offset = default(Vector2)) {
          this.scene = scene;
          this.offset = offset;
        }
      }
    }

    [Serializable]
    public class LevelsFromBlocks {
      /// <summary>
      /// getAllSceneNames includes this scene alongside all block scenes.
      /// </summary>
      public RuntimeSceneRef worldDataScene;
      [Collection(AlwaysExpanded = true)]
      public LevelFromBlocks[] levels;
    }

    #endregion
  }

  [Serializable]
  public class WorldBackgroundBinding : UnityEither<Sprite, GameObject> {
    protected override Description isADescription { get; } = new Description("Single Sprite");
  }
}
