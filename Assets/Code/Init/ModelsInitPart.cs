/*
 * Builds the car skin and world models for a game type from its data, unlocks the starting cars
 * and worlds, and exposes one flag for whether anything was ever purchased. The constructor runs
 * in timed scopes in this order: car models, starting cars, world models, world unlocks and the
 * purchase flag, then debug console actions. Each world model receives both the starting car list
 * and the full car list. The static helpers build the arrays and pick later worlds whose cars fit
 * the first world.
 */
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.GameType;
using Assets.Code.Models;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using Code;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Assets.Code.Init {
  public class ModelsInitPart {
    public readonly ImmutableArray<CarsSkinModel> cModels;
    public readonly ImmutableArray<WorldModel> wModels;
    public readonly IRxVal<bool> somethingEverPurchased;

    public readonly GamePrefs gamePrefs = new GamePrefs();

    public ModelsInitPart(
      DataForGameType gameData, IAPStateProvider iab, IRxVal<bool> additionalSomethingEverPurchased,
      LORVARELAnalytics analytics, ITiming timing, Option<GreedyGamePromotion.Init> ggPromotion
    ) {
      timing.openScope("car models");
      // Indexing the first world assumes the game data has at least one world.
      var firstWorldCarTypes = gameData.worlds[0].carSpriteTypes;
      var worldsCarData = gameData.worlds.Select(world => new WorldCarData(world));
      // Worlds after the first add their cars only if they support every car type of the first
      // world. The lazy Select is enumerated here, inside the open scope.
      var compCarsInTotal = getCompatibleCarsWithTypes(firstWorldCarTypes, worldsCarData.Skip(1));

      // Car models come from every available car group, then the compatible cars, then the promo
      // car when a promotion is present.
      cModels = ModelsInitPart.createCarModels(iab, gameData.availableCarGroups.SelectMany(group => group.cars).Concat(compCarsInTotal).Concat(ggPromotion.map(a => a.promoCar).asEnum()), timing);
      timing.closeScope();

      timing.openScope("unlock cars");
      // Unlock cars.
      var unlockedCarSkinModels = new List<CarsSkinModel>();

      // Each first-world car gets a fresh model, but only the first UnlockedCarsInWorld are
      // unlocked: with 5 cars and a value of 2, cars 0 and 1 are unlocked and all 5 go into the
      // list.
      if (gameData.defaultCarsType == DataForGameType.DefaultCarsType.FIRST_WORLD_AND_ADDITIONAL) {
        for (var i = 0; i < gameData.worlds[0].cars.Length; i++) {
          var carSkin = CarsSkinModel.a(iab, gameData.worlds[0].cars[i]);

          if (i < gameData.worlds[0].UnlockedCarsInWorld) carSkin.unlockTemporary();

          unlockedCarSkinModels.Add(carSkin);
        }
      }
      // Additional default cars are unlocked whatever the default cars type is.
      foreach (var carData in gameData.additionalDefaultCars) {
        var carSkin = CarsSkinModel.a(iab, carData);
        carSkin.unlockTemporary();
        unlockedCarSkinModels.Add(carSkin);
      }
      timing.closeScope();

      timing.openScope("world models");
      // Create worlds.
      this.wModels = createWorldModels(iab, gameData.worlds, unlockedCarSkinModels.ToImmutableArray(), cModels, analytics, timing);
      timing.closeScope();

      timing.openScope("rest");
      // Unlock first world.
      wModels[0].unlockTemporary();

      // Besides the first world, worlds open up when the global define or the world's own binding
      // forces them.
      foreach (var w in wModels) {
        if (Defines.ALL_WORLDS_UNLOCKED || w.binding.alwaysUnlocked) {
          w.unlockTemporary();
        }
      }

      // The flag combines every car and world purchase flag, the no-ads purchase state and the
      // extra flag passed in.
      somethingEverPurchased = RxVal.anyOf(
        cModels.Select(c => c.purchaseInfo.everBeenPurchased).Concat(
          wModels.Select(w => w.purchaseInfo.everBeenPurchased)
        ).Concat(iab.purchaseState(gameData.gameIAPs.noAds))
        .Concat(additionalSomethingEverPurchased),
        true
      );

      // Debug actions are registered each time the console is shown, and they unlock permanently
      // rather than temporarily.
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor("Unlock stuff");
        r.register("Unlock all levels", () => {
          // Marks every level done by setting the completed count to the world's level total.
          foreach (var w in wModels) w.levelsCompleted.value = w.binding.numberOfLevels;
        });
        r.register("Unlock all worlds", () => {
          foreach (var w in wModels) w.unlockPermanently();
        });
        r.register("Unlock all cars", () => {
          foreach (var c in cModels) c.unlockPermanently();
        });
      };
      timing.closeScope();
    }

    /// <summary>
    /// Select is lazy, so scopeIteration counts each binding while ToImmutableArray runs, inside
    /// the caller's open scope. Distinct relies on CarsSkinModel's own equality.
    /// </summary>
    static ImmutableArray<CarsSkinModel> createCarModels(IAPStateProvider iab, IEnumerable<CarBinding> bindings, ITiming timing) {
      return bindings
        .Select(c => { timing.scopeIteration(); return CarsSkinModel.a(iab, c); })
        .Distinct()
        .ToImmutableArray();
    }

    static ImmutableArray<WorldModel> createWorldModels(
      IAPStateProvider iab, IEnumerable<WorldBinding> bindings, ImmutableArray<CarsSkinModel> unlockedCarSkinModels,
      ImmutableArray<CarsSkinModel> cModels, LORVARELAnalytics analytics, ITiming timing
    ) {
      return bindings.Select(
        w => { timing.scopeIteration(); return new WorldModel(iab, w, unlockedCarSkinModels, cModels, analytics); }
      ).ToImmutableArray();
    }

    public struct WorldCarData {
      public readonly WorldCarType[] carTypes;
      public readonly CarBinding[] cars;

      public WorldCarData(WorldCarType[] carTypes, CarBinding[] cars) {
        this.carTypes = carTypes;
        this.cars = cars;
      }

      public WorldCarData(WorldBinding fromWorld) : this(fromWorld.carSpriteTypes, fromWorld.cars) { }
    }

    /// <summary>
    /// A world qualifies when removing its types from the first world's types leaves nothing. First
    /// types {A,B} against {A,B,C} leave none, so the world passes; against {A}, B is left, so it
    /// fails. With no first-world types, every world passes.
    /// </summary>
    public static List<CarBinding> getCompatibleCarsWithTypes(IEnumerable<WorldCarType> firstWorldCarTypes, IEnumerable<WorldCarData> fromWorldCarData) {
      return fromWorldCarData
        .Where(data => !firstWorldCarTypes.Except(data.carTypes).Any())
        .SelectMany(data => data.cars).ToList();
    }
  }
}
