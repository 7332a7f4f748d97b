/*
 * Builds every scene in code and registers it with SceneManager. register lists the build scenes
 * and maps each name to a setup routine, including one scene for each world and level. The setup
 * routines create objects through Prefabs and wire private fields by name with Prefabs.set and
 * Prefabs.get. The static pony flag and the build flavor pick one of three data sets: pony,
 * advanced or the plain coins one. The same flags choose car, screen and UI types throughout, so
 * pony has to be set before these routines run.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.MoreGames;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The project's scenes as its scene files would hold them (there are no scene files here): the Loader, the Main scene
/// with the plainest game data that reaches every screen — two worlds of a few levels, three cars —, and the levels.
/// </summary>
public static class Scenes {
  /// <summary>
  /// Levels per world: register and world both read it, so the two worlds give six level scenes.
  /// </summary>
  public const int levels = 3;
  /// <summary>
  /// Each name becomes a world asset, the product id world-&lt;name&gt; and the prefix of that
  /// world's level scene names.
  /// </summary>
  static readonly string[] worlds = { "meadow", "forest" };
  /// <summary>Whether the game data is the pony flavour's (a pony to dress up) rather than the racing one's (coins).</summary>
  public static bool pony;
  /// <summary>
  /// gameData and carPrefab test pony before this, so pony wins there; world reads this flag on its
  /// own.
  /// </summary>
  static bool advanced => FKRsGeneratedBuildInfo.flavor == GameFlavor.withSpeedAds;

  public static void register() {
    // Cleared before filling, so after each call the build list holds exactly these three names.
    SceneManager.buildScenes.Clear();
    SceneManager.buildScenes.AddRange(new[] { "Loader", "Main", "Empty" });
    SceneManager.register("Loader", loader);
    SceneManager.register("Main", main);
    SceneManager.register("Empty", () => { });
    // Scene names look like "forest Level 3", with n counting from 1; the advanced achievements
    // build the same names, so the two formats must stay in step.
    foreach (var world in worlds)
      for (var i = 1; i <= levels; i++) SceneManager.register($"{world} Level {i}", level);
  }

  static void loader() =>
    Prefabs.scene<Loader>("Loader", setUp: loader => {
      Prefabs.set(loader, "mainScene", new RuntimeSceneRef("Main"));
      // The geocoder asks a server here, and a fresh process's first request can take a good part of half a second.
      Prefabs.set(loader, "waitForLocalGeocodingTimeout", 2f);
      // Canvas and cursor are detached to the root before the loop, so the loop, which moves
      // whatever is still under the loader into the canvas, cannot move either of them.
      var canvas = ((Component) Prefabs.get(loader, "canvas")).transform;
      var cursor = (Component) Prefabs.get(loader, "_controllerMouseCursor");
      canvas.SetParent(null, false);
      cursor.transform.SetParent(null, false);
      foreach (Transform ui in loader.transform) ui.SetParent(canvas, false);
      loader.transform.SetParent(cursor.transform, false);
      Prefabs.set(cursor, "mouseCursorTransform", cursor.transform);
      // Unity UI needs an EventSystem in the scene to receive input; main creates its own as well.
      new GameObject("EventSystem", typeof(EventSystem));
    });

  static void main() =>
    Prefabs.scene<Main>("Main", setUp: main => {
      main.gameObject.AddComponent<Assets.Code.Utils.DontDestroy>();
      // The prefab's data object is destroyed and replaced with the one built here.
      Object.Destroy(main.gameData.gameObject);
      main.gameData = gameData();
      // sponsor and crossPromotion both read main.gameData, so they have to run after it is
      // replaced.
      sponsor(main.gameData);
      crossPromotion(main);
      var input = (UnityEngine.UI.InputField) Prefabs.get(main.gameData.gamePrefabs.dialogPrefab, "input");
      input.placeholder = Prefabs.scene<UnityEngine.UI.Text>("placeholder", input.transform);
      ((PlayScreen) Prefabs.get(main.screens, "play")).camera.tag = "MainCamera";
      var settingsButton = (Component) Prefabs.get(Prefabs.get(main.screens, "start"), "_settings");
      settingsButton.gameObject.AddComponent<UnityEngine.UI.Image>();
      // Places the button 50 pixels in from the top-right corner, using the screen size at setup
      // time, e.g. (1870, 1030) on a 1920x1080 screen.
      settingsButton.transform.position = new Vector3(Screen.width - 50, Screen.height - 50);
      new GameObject("EventSystem", typeof(EventSystem));
      var settings = ((Component) Prefabs.get(main.screens, "settings")).transform;
      Prefabs.scene<MusicToggle>("music", settings);
      Prefabs.scene<SoundToggle>("sound", settings);
      Prefabs.scene<LocalNotificationsToggle>("notifications", settings);
      Prefabs.scene<AccelerometerToggle>("tilt", settings, toggle => toggle.enablesAccelerometer = true);
      // Tilt and touch share a type; only tilt sets enablesAccelerometer, so touch keeps the
      // field's default.
      Prefabs.scene<AccelerometerToggle>("touch", settings);
    });

  static DataForGameType gameData() {
    // The same array goes into the car group and into every world.
    var cars = new[] { car("car-red"), car("car-blue"), car("car-green") };
    var group = Prefabs.scriptable<CarsGroup>();
    Prefabs.set(group, "_cars", cars);
    var worldBindings = worlds.Select(name => world(name, cars)).ToArray();
    // Checked first, so the pony flag overrides the advanced flavor here.
    if (pony) {
      var ponyData = Prefabs.asset<DataForGameTypePony>("game data");
      ponyData.availableCarGroups = new[] { group };
      ponyData.worlds = worldBindings;
      var items = new[] { "akis_1", "akis_2" };
      var look = ponyData.ponyScreenPrefab.ponyAnimation.skeletonDataAsset;
      look.skeletonData = new Spine.SkeletonData { defaultSkin = new Spine.Skin("default") };
      // Builds a minimal skeleton with one slot and one region attachment per item, each pair
      // sharing an index and a name, e.g. slot 0 "akis_1" shows attachment "akis_1" from the
      // default skin.
      for (var i = 0; i < items.Length; i++) {
        look.skeletonData.slots.Add(new Spine.SlotData(i, items[i]) { attachmentName = items[i] });
        look.skeletonData.defaultSkin.AddAttachment(i, items[i], new Spine.RegionAttachment(items[i]));
      }
      // Every world's car uses the same skeleton asset as the customize screen.
      foreach (var world in worldBindings)
        ((Spine.Unity.SkeletonAnimation) Prefabs.get(world.carPhysics, "ponyAnimation")).skeletonDataAsset = look;
      var customize = ponyData.ponyScreenPrefab;
      // Two color tabs and one item tab that lists both items with no additional names.
      customize.colorTabData.AddRange(new[] { new PonyCustomizeScreen.ColorTabData(), new PonyCustomizeScreen.ColorTabData() });
      customize.tabsData = new List<PonyCustomizeScreen.TabData> { new PonyCustomizeScreen.TabData {
        items = items.Select(item => new PonyCustomizeScreen.ItemData { name = item, additionalNames = new string[0] }).ToList()
      } };
      return ponyData;
    }
    if (advanced) {
      var advancedData = Prefabs.asset<DataForGameTypeAdvanced>("game data");
      advancedData.availableCarGroups = new[] { group };
      advancedData.worlds = worldBindings;
      // The only product added for advanced data: consumable, 99 cents, no sweet pricing group.
      Prefabs.set(advancedData, "_refillFuel", new ConsumableIAP(
        new IAPListing { title = "fuel" }, new Price(99), "refill-fuel", Option<SweetPricingGroup>.None
      ));
      return advancedData;
    }
    var data = Prefabs.asset<DataForGameTypeFKR>("game data");
    data.availableCarGroups = new[] { group };
    data.worlds = worldBindings;
    // One coin pack at 99 cents that grants 1000 coins with no bonus, so its totalAmount is 1000.
    Prefabs.set(data.currencyModule, "_buyCoins", new List<VirtualCurrencyIAP> {
      new VirtualCurrencyIAP(new IAPListing { title = "coins" }, new Price(99), "coins-1000", 1000, 0)
    });
    var coinsDialog = (Component) Prefabs.get(data.currencyModule.buyCoinsScreen, "buyCoinsDialog");
    var coinsButton = Prefabs.scene<BuyCoinsButton>("coins", coinsDialog.transform);
    // The button created under the dialog also becomes the whole content of the dialog's button
    // list, replacing whatever the list held.
    Prefabs.set(coinsDialog, "_buyCoinsButtons", new List<BuyCoinsButton> { coinsButton });
    var lottery = data.currencyModule.lotteryScreen;
    // Three empty targets, left, middle and right in that order, each parented to the lottery
    // screen.
    Prefabs.set(lottery, "targets", new[] { "left", "middle", "right" }.Select(side => {
      var target = new GameObject(side).transform;
      target.SetParent(lottery.transform, false);
      return target;
    }).ToArray());
    return data;
  }

  /// <summary>A sponsor's promotion for one country: its logo on the start screen and its car among the cars.</summary>
  static void sponsor(DataForGameType data) {
    var promotion = new GreedyGamePromotion();
    var logo = Prefabs.asset<LogoUIBinding>("sponsor logo");
    Prefabs.scene<UnityEngine.UI.Text>("sponsor", logo.transform).text = "Sponsor";
    Prefabs.set(promotion, "countryCodes", new[] { "IN" });
    Prefabs.set(promotion, "logo", logo);
    // Built by car, so it gets a PermanentIAP with the id car-sponsor at 99 cents and registered
    // sprites, like the other cars.
    Prefabs.set(promotion, "promoCar", car("car-sponsor"));
    Prefabs.set(promotion, "carUnlockButtonPrefab", Prefabs.asset<UIClickForwarder>("sponsor car unlock"));
    Prefabs.set(promotion, "carUnlockPromoScreenPrefab", Prefabs.asset<UIClickForwarder>("sponsor screen"));
    // Writes the UnityOption fields directly, so greedyGamePromotion.value then reads as
    // Some(promotion).
    Prefabs.set(data.greedyGamePromotion, "_isSome", true);
    Prefabs.set(data.greedyGamePromotion, "_value", promotion);
  }

  /// <summary>The start screen's places for the maker's other games, and the game popup's places for their pictures.</summary>
  static void crossPromotion(Main main) {
    var start = (Component) Prefabs.get(main.screens, "start");
    var sidebar = (Transform) Prefabs.get(start, "promoGamePlacesParent");
    var places = (List<GamePlaceBinding>) Prefabs.get(start, "promoGamePlaces");
    // Adds three places under the sidebar, then hides every place in the list, including any it
    // already held.
    for (var i = 0; i < 3; i++) places.Add(Prefabs.scene<GamePlaceBinding>("game", sidebar));
    places.ForEach(place => place.gameObject.SetActive(false));
    var moreGames = (Component) Prefabs.get(main.gameData.tryMoreGamesLORVARELModule, "moreGamesScreen");
    var popup = (Component) Prefabs.get(moreGames, "_selectedGamePopup");
    var pictures = (List<ImageFromWWW>) Prefabs.get(popup, "extraImages");
    // Two extra picture slots under the game popup.
    for (var i = 0; i < 2; i++) pictures.Add(Prefabs.scene<ImageFromWWW>("picture", popup.transform));
  }

  /// <summary>
  /// A permanent product that is never in a sweet pricing group; car passes its id as the title
  /// too.
  /// </summary>
  static PermanentIAP iap(string id, string title, int cents) =>
    new PermanentIAP(new IAPListing { title = title }, new Price(cents), id, Option<SweetPricingGroup>.None);

  static CarBinding car(string id) {
    // The same pony-or-advanced choice that picks the screens also picks the binding type.
    var car = pony || advanced ? Prefabs.scriptable<AdvancedCarBinding>() : Prefabs.scriptable<CarBinding>();
    car.name = id;
    Prefabs.set(car, "_iapData", iap(id, id, 99));
    Prefabs.set(car, "_types", new[] { WorldCarType.Default });
    // Registers the car's sprites under CarSprites/<id>, e.g. CarSprites/car-red.
    Resources.register("CarSprites/" + id, Prefabs.asset<CarSprites>(id));
    return car;
  }

  static WorldBinding world(string name, CarBinding[] cars) {
    var world = Prefabs.asset<WorldBinding>(name);
    Prefabs.set(world, "_prefix", name);
    // Matches the number of level scenes register creates for each world.
    Prefabs.set(world, "_numberOfLevels", levels);
    Prefabs.set(world, "_cars", cars);
    Prefabs.set(world, "unlockedCars", 1);
    world.carSpriteTypes = new[] { WorldCarType.Default };
    // World products cost 199 cents, e.g. world-meadow.
    world.iapData = iap("world-" + name, name, 199);
    world.advancedMode = advanced;
    world.levelSelectScreenPrefab = advanced
      ? Prefabs.asset<LevelSelectScreenAdvanced>("level select") : Prefabs.asset<LevelSelectScreen>("level select");
    if (advanced) {
      // One entry per level from 1 to levels, each with the same two goals: TIME with value 60 and
      // BACKFLIPS with value 1.
      Prefabs.set(world, "achievements", Enumerable.Range(1, levels).Select(i => new WorldBinding.LevelAchievments {
        sceneRef = new RuntimeSceneRef($"{name} Level {i}"),
        achievement1 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.TIME, value = 60 },
        achievement2 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.BACKFLIPS, value = 1 }
      }).ToList());
      var panel = (Component) Prefabs.get(world.levelSelectScreenPrefab, "levelSelectPanel");
      // The panel's original button object is destroyed and its reference is swapped for an
      // advanced button asset.
      Object.Destroy(((Component) Prefabs.get(panel, "button")).gameObject);
      Prefabs.set(panel, "button", Prefabs.asset<LevelButtonAdvanced>("button"));
      // Only the advanced level select gets the fuel UI, in line with the refill product that
      // exists only in advanced data.
      fuel(world.levelSelectScreenPrefab);
    }
    // Pony and advanced share the advanced finish and car select screens; only the plain game gets
    // the coins finish screen.
    if (pony || advanced) {
      world.finishScreenPrefab = Prefabs.asset<LevelFinishedScreenAdvanced>("level finished");
      world.carSelectScreenPrefab = Prefabs.asset<CarSelectScreenAdvanced>("car select");
      ((Component) Prefabs.get(world.carSelectScreenPrefab, "button")).gameObject.AddComponent<UnityEngine.UI.Image>();
    } else {
      world.finishScreenPrefab = Prefabs.asset<LevelFinishedScreenWithCoins>("level finished");
      world.carSelectScreenPrefab = Prefabs.asset<CarSelectScreen>("car select");
    }
    // Unlike the screens above, the play UI ignores pony, so a pony build gets StandardPlayUI
    // unless the flavor is also advanced.
    world.playUIPrefab = advanced ? Prefabs.asset<AdvancedPlayUI>("play UI") : Prefabs.asset<StandardPlayUI>("play UI");
    // carPrefab is called separately for each world.
    world.carPhysics = carPrefab();
    return world;
  }

  /// <summary>The Advanced level select's fuel bar beside its refill button, the time to the next fuel and the world's stars.</summary>
  static void fuel(LevelSelectScreen screen) {
    // The fuel widget's refillButton points at the screen's own refill button.
    var worldFuel = Prefabs.scene<WorldFuel>("fuel", screen.transform, f => Prefabs.set(f, "refillButton", Prefabs.get(screen, "refillButton")));
    // Fills the bar's two sprite fields: active named full, inactive named empty.
    foreach (var (field, name) in new[] { ("activeSprite", "full"), ("inactiveSprite", "empty") }) {
      var sprite = Prefabs.blankSprite;
      sprite.name = name;
      Prefabs.set(Prefabs.get(worldFuel, "bar"), field, sprite);
    }
    // Two next-fuel timers with empty prefixes: one under the fuel widget, and one in the refill
    // panel driven by the panel's timeUntilRefill.
    Prefabs.scene<RefillTimer>("next fuel", worldFuel.transform, timer => timer.prefix = "");
    var refillPanel = (GasRefillPanelBinding) Prefabs.get(screen, "gasRefillPanel");
    Prefabs.scene<RefillTimer>("next fuel", refillPanel.transform, timer => {
      timer.timer = refillPanel.timeUntilRefill;
      timer.prefix = "";
    });
    Prefabs.scene<WorldTotalStars>("stars", screen.transform);
  }

  static BaseCar carPrefab() {
    BaseCarWithWheels car = pony ? Prefabs.asset<PonyCar>("car")
      : advanced ? Prefabs.asset<AdvancedCar>("car") : Prefabs.asset<Car>("car");
    // Adds colliders at setup: a box on the body and a circle on each wheel, and each wheel gets
    // its own physics material.
    car.body.gameObject.AddComponent<BoxCollider2D>();
    foreach (var wheel in new[] { car.leftWheel, car.rightWheel })
      wheel.gameObject.AddComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D();
    car.body.gameObject.layer = SRLayers.Body;
    return car;
  }

  static void level() =>
    Prefabs.scene<Level>("Level", setUp: level => {
      new GameObject("Start Position").transform.SetParent(level.transform, false);
      // A level gets a start position child and a trigger collider tagged Finish, placed 100 units
      // to the right of the level's origin.
      var finish = new GameObject("Finish").AddComponent<BoxCollider2D>();
      finish.isTrigger = true;
      finish.tag = "Finish";
      finish.transform.SetParent(level.transform, false);
      finish.transform.localPosition = new Vector3(100, 0);
    });
}
