using System.Linq;
using Assets.Code;
using Assets.Code.Cars;
using Assets.Code.GameType;
using Assets.Code.Init;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The project's scenes as its scene files would hold them (there are no scene files here): the Loader, the Main scene
/// with the plainest game data that reaches every screen — one world of a few levels and two cars —, and the levels.
/// </summary>
public static class Scenes {
  public const int levels = 3;

  public static void register() {
    SceneManager.buildScenes.Clear();
    SceneManager.buildScenes.AddRange(new[] { "Loader", "Main", "Empty" });
    SceneManager.register("Loader", loader);
    SceneManager.register("Main", main);
    SceneManager.register("Empty", () => { });
    for (var i = 1; i <= levels; i++) {
      var number = i;
      SceneManager.register($"meadow Level {number}", () => level(number));
    }
  }

  static void loader() =>
    Prefabs.scene<Loader>("Loader", setUp: loader => Prefabs.set(loader, "mainScene", new RuntimeSceneRef("Main")));

  static void main() =>
    Prefabs.scene<Main>("Main", setUp: main => {
      main.gameObject.AddComponent<Assets.Code.Utils.DontDestroy>();
      main.gameData = gameData(main.transform);
    });

  static DataForGameType gameData(Transform parent) {
    var data = Prefabs.asset<DataForGameTypeFKR>("game data");
    var cars = new[] { car("car-red"), car("car-blue") };
    var group = Prefabs.scriptable<CarsGroup>();
    Prefabs.set(group, "_cars", cars);
    data.availableCarGroups = new[] { group };
    data.worlds = new[] { world(cars) };
    return data;
  }

  static CarBinding car(string id) {
    var car = Prefabs.scriptable<CarBinding>();
    car.name = id;
    return car;
  }

  static WorldBinding world(CarBinding[] cars) {
    var world = Prefabs.asset<WorldBinding>("meadow");
    Prefabs.set(world, "_prefix", "meadow");
    Prefabs.set(world, "_numberOfLevels", levels);
    Prefabs.set(world, "_cars", cars);
    return world;
  }

  static void level(int number) => Prefabs.scene<Level>($"Level {number}");
}
