/*
 * Defines level identifiers, per-run results and a per-world progress model. LevelId is zero-based
 * and LevelNumber one-based, and they convert implicitly by one. WorldModel reads a WorldBinding,
 * builds its car skin lists and binds player preferences for completion, unlocks, play counts,
 * best times and achievement bits. A won levelCompleted updates stored progress and pushes
 * anyLevelCompletedObs. That push recomputes totalStars, which gates cars through isCarUnlocked.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Configuration;
using Assets.Code.Init;
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Models {
  public struct LevelId : IEquatable<LevelId> {
    public readonly int value;

    public bool Equals(LevelId other) { return value == other.value; }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is LevelId && Equals((LevelId) obj);
    }

    public override int GetHashCode() { return value; }

    public static bool operator ==(LevelId left, LevelId right) { return left.Equals(right); }

    public static bool operator !=(LevelId left, LevelId right) { return !left.Equals(right); }

    public LevelId(int value) {
      this.value = value;
    }

    public override string ToString() { return string.Format("{0}({1})", "LevelId", value); }

    /// <summary>
    /// Example: LevelId(0) converts to LevelNumber(1).
    /// </summary>
    public static implicit operator LevelNumber(LevelId ln) => new LevelNumber(ln.value + 1);
  }

  public struct LevelNumber : IEquatable<LevelNumber> {
    public readonly int value;

    public bool Equals(LevelNumber other) { return value == other.value; }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is LevelNumber && Equals((LevelNumber) obj);
    }

    public override int GetHashCode() { return value; }

    public static bool operator ==(LevelNumber left, LevelNumber right) { return left.Equals(right); }

    public static bool operator !=(LevelNumber left, LevelNumber right) { return !left.Equals(right); }

    public LevelNumber(int value) {
      this.value = value;
    }

    public LevelNumber next => new LevelNumber(value + 1);
    public override string ToString() { return string.Format("{0}({1})", "LevelNumber", value); }

    /// <summary>
    /// The inverse of LevelId's conversion, so a round trip keeps the value: LevelNumber(1) becomes
    /// LevelId(0).
    /// </summary>
    public static implicit operator LevelId(LevelNumber ln) => new LevelId(ln.value - 1);
  }

  public class LevelCompletedData
  {
    private const string FINISHED_TIMES = "finished-times";

    public readonly bool won;
    public readonly int coins;
    public readonly int achievementStars;
    public readonly float time;
    public readonly float averageFPS;
    public readonly float distance; // meters
    public readonly float maxSpeed;
    public readonly Option<LevelCompletedAdvancedData> advanced;
    public readonly Option<FinishPlace> finishPlaceOpt;
    public readonly bool testModeRestart;
    public readonly PrefVal<uint> finishedTimes;
    public readonly Option<float> coinMultiplier;
    
    /// <summary>
    /// Constructing this has a side effect: when won is set, it increments the persisted
    /// finished-times counter, so each instance built for a win counts once.
    /// </summary>
    public LevelCompletedData(
      bool won, int coinsEarned, int achievementStarsEarned, float levelPlayTime, float framesPerSecond,
      Option<LevelCompletedAdvancedData> advancedData,
      float distance, float maxSpeedReached,
      Option<FinishPlace> finishedPlace,
      Option<float> coinMultiplier,
      bool testModeRestart
    ) {
      this.won = won;
      this.coins = coinsEarned;
      this.achievementStars = achievementStarsEarned;
      this.time = levelPlayTime;
      this.maxSpeed = maxSpeedReached;
      this.advanced = advancedData;
      this.distance = distance;
      this.finishPlaceOpt = finishedPlace;
      this.testModeRestart = testModeRestart;
      this.coinMultiplier = coinMultiplier;
      this.averageFPS = framesPerSecond;
      finishedTimes = PrefVal.player.uinteger(FINISHED_TIMES, 0);
      if (won) finishedTimes.value += 1;
    }

    /// <summary>
    /// TIME truncates the play time before comparing, so 30.9 seconds passes a limit of 30.
    /// BACKFLIPS and FRONTFLIPS read advanced data, which must be present. Any other type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool checkAchievement(WorldBinding.Achievment achievement) {
      switch (achievement.type) {
        case WorldBinding.AchievementType.TIME:
          return (int) time <= achievement.value;
        case WorldBinding.AchievementType.STAR:
          return achievementStars > 0;
        case WorldBinding.AchievementType.BACKFLIPS:
          return advanced.get.backflips >= achievement.value;
        case WorldBinding.AchievementType.FRONTFLIPS:
          return advanced.get.frontflips >= achievement.value;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }

  public class LevelCompletedAdvancedData {
    public readonly int backflips;
    public readonly int frontflips;
    public readonly bool perfectRun;

    public LevelCompletedAdvancedData(int backflips, int frontflips, bool perfectRun) {
      this.backflips = backflips;
      this.frontflips = frontflips;
      this.perfectRun = perfectRun;
    }
  }

  public struct FinishPlace : IEquatable<FinishPlace> {
    public readonly uint place;
    
    public FinishPlace(uint place) { this.place = place; }

    public override string ToString() => $"{nameof(FinishPlace)}[{place}]";

    public bool Equals(FinishPlace other) { return place == other.place; }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false; return obj is FinishPlace && Equals((FinishPlace) obj);
    }

    public override int GetHashCode() { return (int) place; }

    public static bool operator ==(FinishPlace left, FinishPlace right) { return left.Equals(right); }

    public static bool operator !=(FinishPlace left, FinishPlace right) { return !left.Equals(right); }
  }

  public class WorldModel
  {
    public class BlockLevelData {
      public readonly string worldDataScenePath;
      public readonly BlockLevelPart[] levelData;

      public BlockLevelData(string worldDataScenePath, BlockLevelPart[] levelData) {
        this.worldDataScenePath = worldDataScenePath;
        this.levelData = levelData;
      }
      
      public struct BlockLevelPart {
        public readonly string scenePath;
        public readonly Vector2 offset;

        public BlockLevelPart(string scenePath, Vector2 offset) {
          this.scenePath = scenePath;
          this.offset = offset;
        }
      }
    }

    public struct SceneName {
      public readonly string value;
      
      public SceneName(string value) { this.value = value; }
    }

    public readonly WorldBinding binding;
    public readonly System.Collections.Immutable.ImmutableArray<CarsSkinModel> carsSkinModels;
    public readonly System.Collections.Immutable.ImmutableArray<CarsSkinModel> currentWorldCarsSkinModels;
    /// <summary>
    /// Highest level number completed, persisted per world; 0 means none.
    /// </summary>
    public readonly RxRef<int> levelsCompleted;
    private readonly RxRef<bool> permanentlyUnlocked;
    public bool isUnlocked { get; private set; }
    /// <summary>
    /// tempUnlockTime is on the Time.time clock, so the window counts seconds of the running
    /// session.
    /// </summary>
    public bool isUnlockedTimed { get { return tempUnlockTime >= Time.time; } }
    private readonly PrefVal<DateTime> unlockedEndDate;
    public readonly com.beltelor.ObroVia.tlpiab.IAPState purchaseInfo;

    public double tempUnlockTime { get; private set; }


    public string name { get { return binding.prefix; } }

    public readonly bool isAdvanced;
    private readonly System.Collections.Generic.List<PrefVal<int>> timesPlayed = new System.Collections.Generic.List<PrefVal<int>>();
    private readonly System.Collections.Generic.List<PrefVal<float>> bestTimes = new System.Collections.Generic.List<PrefVal<float>>();
    public readonly IOnLevelLoad[] onLoadCallbacks;
    public readonly com.beltelor.ObroVia.Analytics.LORVARELAnalytics analytics;

    public readonly com.beltelor.LORVARELLib.Reactive.Subject<Unit> anyLevelCompletedObs =
      new com.beltelor.LORVARELLib.Reactive.Subject<Unit>();

    private readonly System.Collections.Generic.List<PrefVal<int>> achievements = new System.Collections.Generic.List<PrefVal<int>>();

    public readonly RxRef<int> totalStars = new RxRef<int>(0);

    private static int one(bool val) => val ? 1 : 0;

    /// <summary>
    /// Adds one star per true flag from getCompletedAchievements, giving up to four per level.
    /// Non-advanced worlds contribute at most one per level.
    /// </summary>
    private void refreshStars() {
      int totalStars = 0;
      for (int i = 0; i < binding.numberOfLevels; i++) {
        totalStars += getCompletedAchievements(new LevelId(i)).mapVal(
          t => one(t._1) + one(t._2) + one(t._3) + one(t._4)
        );
      }

      this.totalStars.value = totalStars;
    }

    #region Constructor

    public WorldModel(
      com.beltelor.ObroVia.tlpiab.IAPStateProvider iab,
      WorldBinding binding,
      System.Collections.Immutable.ImmutableArray<CarsSkinModel> unlockedCarSkinModels,
      System.Collections.Immutable.ImmutableArray<CarsSkinModel> cModels,
      com.beltelor.ObroVia.Analytics.LORVARELAnalytics analytics)
    {
      this.binding = binding;
      this.analytics = analytics;
      binding.init();

      // Keeps only skins sharing a type with binding.carSpriteTypes. The loop then adds a
      // temporarily unlocked skin for each world car whose prefab is not already listed.
      carsSkinModels = cModels.RemoveAll(c => !c.types.Intersect(binding.carSpriteTypes).Any());

      foreach (var carSprite in binding.cars) {
        if (carsSkinModels.Any(c => c.prefab == carSprite)) continue;
        var carSkin = CarsSkinModel.a(iab, carSprite);
        carsSkinModels = carsSkinModels.Add(carSkin);
        carSkin.unlockTemporary();
      }

      currentWorldCarsSkinModels =
        binding.cars.Select(car => CarsSkinModel.a(iab, car))
          .ToImmutableArray();

      // When none of the kept skins is in unlockedCarSkinModels, the first car of this world, if
      // any, is unlocked temporarily.
      if (carsSkinModels.All(c => !unlockedCarSkinModels.Contains(c))) {
        foreach (var carsSkinModel in currentWorldCarsSkinModels.get(0))
          carsSkinModel.unlockTemporary();
      }

      onLoadCallbacks = binding.GetComponents<IOnLevelLoad>();
      this.isAdvanced = binding.advancedMode;

      // Preference keys are namespaced by binding.prefix. Per-level keys use the level label, and
      // getLevelLabel(new LevelId(i)) receives LevelNumber i+1.
      levelsCompleted = PrefVal.player.integer("completed|" + binding.prefix, 0).toRxRef();
      permanentlyUnlocked = PrefVal.player.boolean("permanent|" + binding.prefix, false).toRxRef();
      unlockedEndDate = PrefVal.player.dateTime("time|" + binding.prefix, new DateTime(2000, 1, 1));

      // These lists are indexed by LevelId.value. achievements is filled only in advanced mode, so
      // every read of it sits behind isAdvanced.
      for (int i = 0; i < binding.numberOfLevels; i += 1)
      {
        String levelLabel = getLevelLabel(new LevelId(i));
        timesPlayed.Add(PrefVal.player.integer("times|" + levelLabel, 0));
        bestTimes.Add(PrefVal.player.flt("best-time|" + levelLabel, -1.0f));
        if(isAdvanced)
          achievements.Add(PrefVal.player.integer("achievments|" + levelLabel, 0));
      }
      // Only unlockTemporary sets this true, triggered below by a purchase or the permanent flag.
      // Nothing here resets it.
      isUnlocked = false;

      purchaseInfo = iab.getState(binding.iapData);
      purchaseInfo.everBeenPurchased.subscribe(purchased => {
        if (purchased) unlockTemporary();
      });

      permanentlyUnlocked.subscribe(unlocked => {
        if (unlocked) unlockTemporary();
      });

      // refreshTimed restores a stored timed window. refreshStars sets the initial total before
      // the subscription updates it after each win.
      refreshTimed();
      refreshStars();
      anyLevelCompletedObs.subscribe(_ => refreshStars());
    }

    #endregion

    public override string ToString() { return string.Format("World[{0}]", name); }

    public void unlockTemporary() {
      isUnlocked = true;
    }

    public void unlockPermanently() {
      permanentlyUnlocked.value = true;
    }

    #region Level Completed

    public void levelStarted(LevelId level) {
      // timesPlayed has one entry per level, so a level outside 0..numberOfLevels-1 makes the list
      // indexer throw.
      timesPlayed[level.value].value += 1;

      if (isAdvanced) {
        WorldBinding.LevelAchievments achievement = binding.getAchievements(level);
        if(Log.isDebug)
          Log.rdebug($"Achievements for level {level}: {achievement}");
      }
    }

    public Option<AdvancedLevelResult> levelCompleted(
      LevelNumber levelNumber, LevelCompletedData data)
    {
      // Example: with levelsCompleted 3, winning level number 4 is a first completion and raises
      // it to 4. Replaying level number 2 is not.
      bool firstTimeCompleted = data.won && levelNumber.value > levelsCompleted.value;
      // Reported on every call, win or loss. The play count is sent only for a first completion,
      // at index levelNumber.value - 1 because the lists are zero-based.
      analytics.report(new AE_LevelFinished(
        getLevelLabel(levelNumber), data.won, data.averageFPS, 
        firstTimeCompleted ? timesPlayed[levelNumber.value - 1].value.some() : Option<int>.None
      ));
        
      Option<AdvancedLevelResult> result = F.none<AdvancedLevelResult>();

      if (data.won)
      {
        if(firstTimeCompleted)
          levelsCompleted.value = levelNumber.value;

        LevelId levelId = levelNumber;
        var bestScoreRef = bestTimes[levelId.value];
        bool isNewTime = false;
        // A stored -1 means no best time yet, so any time replaces it.
        if (bestScoreRef.value < 0 || data.time < bestScoreRef.value) {
          bestScoreRef.value = data.time;
          isNewTime = true;
        }

        if (isAdvanced) {
          var achievment = achievements[levelId.value];
          WorldBinding.LevelAchievments achievments = binding.getAchievements(levelId);
          // Masks 1, 2 and 4 select bits 0, 1 and 2: first achievement, second achievement and
          // perfect run. A stored 5 means the first achievement and a perfect run.
          var bitVector = new System.Collections.Specialized.BitVector32(achievment.value);
          
          var achievment1 = bitVector[1];
          var achievment2 = bitVector[2];
          var perfect = bitVector[4];
          
          bool achievment1unlocked = data.checkAchievement(achievments.achievement1);
          bool achievment2unlocked = data.checkAchievement(achievments.achievement2);
          bool perfectUnlocked = data.advanced.get.perfectRun;
          // Old bits are ORed in, so an achievement once earned stays earned.
          bitVector[1] = achievment1 || achievment1unlocked;
          bitVector[2] = achievment2 || achievment2unlocked;
          bitVector[4] = perfect || perfectUnlocked;

          achievment.value = bitVector.Data;

          // This branch runs only on a win, so the first star is GOT_NOW. Each other star compares
          // its previous flag with this run's.
          result = new AdvancedLevelResult(AdvancedLevelResult.StarState.GOT_NOW,
            AdvancedLevelResult.calcStarState(achievment1, achievment1unlocked),
            AdvancedLevelResult.calcStarState(achievment2, achievment2unlocked),
            AdvancedLevelResult.calcStarState(perfect, perfectUnlocked),
            isNewTime
          ).some();
        }

        anyLevelCompletedObs.push(F.unit);
      }

      // None unless the level was won in an advanced world.
      return result;
    }

    public System.Tpl<bool, bool, bool, bool> getCompletedAchievements(LevelId levelId)
    {
      // Example: levelsCompleted 3 marks LevelId 0 to 2 finished. Non-advanced worlds report false
      // for the three achievement flags.
      bool finished = levelId.value + 1 <= levelsCompleted.value;
      bool archivement1 = false, archivement2 = false, perfect = false;
      
      if( isAdvanced )
      {
        var achievment = achievements[levelId.value];
        var bitVector = new System.Collections.Specialized.BitVector32(achievment.value);
        archivement1 = bitVector[1];
        archivement2 = bitVector[2];
        perfect = bitVector[4];
      }
      return F.t(finished, archivement1, archivement2,  perfect);
    }

    #endregion

    /// <summary>
    /// This also opens the level after the last completed one: with levelsCompleted 3, LevelId 3
    /// (level number 4) is playable.
    /// </summary>
    public bool canPlayLevel(LevelId levelId) { return levelId.value <= levelsCompleted.value; }

    public string getLevelLabel(LevelNumber levelNumber) {
      return binding.getLevelLabel(levelNumber);
    }
      
    /// <summary>
    /// With block levels in the binding, returns the world data scene plus this level's block
    /// scenes and offsets. Otherwise it returns a scene named by the label of levelId's level
    /// number.
    /// </summary>
    public Either<SceneName, BlockLevelData> getLevelLoadData(LevelId levelId) =>
      binding.levelsFromBlocks.value
      .map(levels => new BlockLevelData(
        levels.worldDataScene.scenePath,
        levels.levels[levelId.value].blocks.Select(block => new BlockLevelData.BlockLevelPart(
            block.scene.scenePath, block.offset
          )
        ).ToArray()
      )).toRight(() => new SceneName(binding.getLevelLabel(levelId)));

    public System.Collections.Immutable.ImmutableArray<CarsSkinModel> getSortedCarsSkinModels() => 
      carsSkinModels.OrderBy(c => !c.isUnlocked.value).ToImmutableArray();

    public void unlockTimed(double seconds) {
      // Only ever extends the window; a shorter request leaves tempUnlockTime unchanged.
      tempUnlockTime = Math.Max(tempUnlockTime, Time.time + seconds);
    }

    public void unlockTimed(DateTime date) {
      var oldUnlockDate = unlockedEndDate.value;
      // The stored end date only moves later, and the session window is then recomputed from it.
      if (oldUnlockDate < date) unlockedEndDate.value = date;
      refreshTimed();
    }

    private void refreshTimed() {
      // Converts the stored end date into seconds from now, so a date one hour ahead gives
      // Time.time + 3600. A past date yields a negative count, which cannot extend the window.
      unlockTimed(unlockedEndDate.value.Subtract(DateTime.Now).TotalSeconds);
    }

    public bool isCarUnlocked(AdvancedCarBinding car) {
      // A car unlocks once the world's total stars reach its unlockStars.
      return totalStars.value >= car.unlockStars;
    }

    /// <summary>
    /// Returns -1 for a level never won.
    /// </summary>
    public float bestTime(LevelId levelId) => bestTimes[levelId.value].value;
  }
}
