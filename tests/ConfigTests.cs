using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Components;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ConfigTests : EngineTest {
  const string waterfall = @"{
    ""ad-fetch-timeout"": 2.5, ""reset-min-period"": 30,
    ""networks"": [{ ""ad-net"": ""InMobi"", ""times"": 2 }, { ""ad-net"": ""Nope"", ""times"": 1 }, { ""ad-net"": ""UnityAds"", ""times"": 1 }]
  }";

  [Fact]
  public void theWaterfallRepeatsNetworksAndOnlyTheLenientParserSkipsUnknownOnes() {
    var cfg = Config.parse(waterfall, AdWaterfallConfig.ignoreUnknownNetworksParser).rightOrThrow;

    Assert.Equal(new[] { AdNetwork.InMobi, AdNetwork.InMobi, AdNetwork.UnityAds }, cfg.networks);
    Assert.Equal(2500, cfg.controllerConfig.adFetchTimeout.millis);
    Assert.Equal(30000, cfg.controllerConfig.resetMinPeriod.millis);
    Assert.Contains("networks[1].ad-net", Config.parse(waterfall, AdWaterfallConfig.strictParser).leftOrThrow.message);
  }

  [Fact]
  public void offerwallEntriesAndLinksAreReadFromTheirSections() {
    var offerwalls = Config.parse(
      @"[{ ""name"": ""InMobi"", ""weight"": 1.5 }, { ""name"": ""Kidoz"", ""weight"": 0 }]",
      Config.immutableListParser(OfferwallsCfg.OfferwallEntry.parser)
    ).rightOrThrow;
    Assert.Equal(new OfferwallsCfg.OfferwallEntry(AdNetwork.InMobi, 1.5f), offerwalls[0]);
    Assert.Equal(F.some(AdNetwork.InMobi), new OfferwallsCfg(offerwalls, false).randomType);

    var links = Config.parse(
      @"{ ""g+"": ""a"", ""twitter"": ""b"", ""facebook"": ""c"", ""more-games"": ""d"", ""rate"": ""e"", ""web"": ""f"" }",
      Config.configParser.map(c => new LinksCfg(c))
    ).rightOrThrow;
    Assert.Equal("e", links.rate);
    Assert.Equal(F.some("a"), links["g+"]);
    Assert.Equal(F.none<string>(), links["blog"]);
  }

  [Fact]
  public void aFetchedConfigIsCachedWithItsUrlAndVersionAndACorruptCacheIsErased() {
    var ops = LORVARELConfigsWithURLAndCfgVerCacheOps.instance;
    var blob = PersistentDataCache.instance.get.blobFor(ops.cacheFileNameFor(new CfgVer("game-1"), F.some(new CfgSubVer(2))));
    var fetched = new ConfigJsonWithURLAndCfgVer(
      new ConfigJsonWithURL("{\"a\": 1}", new ConfigFetcher.Urls(new Uri("http://127.0.0.1:8731/game.json?age=5"))),
      new CfgVer("game-1")
    );

    ops.store(blob, fetched, Log.defaultLogger);
    Assert.Equal(F.some(fetched), ops.read(blob, Log.defaultLogger));
    Assert.Equal("http://127.0.0.1:8731/game.json", ConfigJsonWithURLAndCfgVer.reportStr.asString(fetched).Split(' ')[0]);

    blob.store(new byte[] { 1, 2, 3 });
    Assert.Equal(F.none<ConfigJsonWithURLAndCfgVer>(), ops.read(blob, Log.defaultLogger));
    Assert.False(blob.cached);
  }

  [Fact]
  public void crossPromoSettingsJoinPromoImagesToTheBaseUrl() {
    var game = Config.parse(@"{
      ""name"": ""Trucks"", ""icon"": ""icons/big truck.png"", ""description"": ""d"", ""tag-line"": ""t"", ""pkg"": ""com.kids.trucks"",
      ""url"": ""https://play.example/trucks"", ""promo-pics"": [{ ""main"": ""trucks/1.png"", ""thumb"": ""trucks/1s.png"" }]
    }", XPromoGridButtonSettings.parser(new Url("http://127.0.0.1:8731/xpromo/"))).rightOrThrow;

    Assert.Equal("icons/big%20truck.png", game.iconUrl.url);
    Assert.Equal("com.kids.trucks", game.bundleIdentifier);
    Assert.Equal("http://127.0.0.1:8731/xpromo/trucks/1s.png", game.promoImageUrls.Single().thumbnail.url);
  }

  [Fact]
  public void anAdEventBuildsItsPayloadForEachAnalyticsService() {
    var evt = new AE_LORVARELAds_TryShowAd(AdFormat.Rewarded, "Car Select", F.some(AdNetwork.InMobi));

    var ga = evt.toGA();
    Assert.Equal(("tlpads_try_show_ad", "rewarded", "InMobi"), (ga.category, ga.action, ga.label));
    Assert.Equal("InMobi", evt.firebaseParams()["filled_with"].fold(s => s, l => null, d => null));
    Assert.Equal("Car Select", evt.flurryParams()["screen"]);
    Assert.Equal(
      new[] { "ad-network=InMobi", "screen=Car Select", "kind=button-clicked" },
      evt.crunchy.data.Select(kv => $"{kv.Key}={kv.Value}")
    );
    Assert.Equal("none", new AE_LORVARELAds_TryShowAd(AdFormat.Interstitial, "Play", F.none<AdNetwork>()).crunchy.data[0].Value);
  }

  [Fact]
  public void lastSessionDataIsKeptBetweenRunsAndReportedAtBootup() {
    var session = new LastSessionData(DateTime.Now.AddMinutes(-10), DateTime.Now.AddMinutes(-1));
    PrefVal.player.custom("last-session", LastSessionData.now, LastSessionData.serializedRW).value = session;

    var kept = PrefVal.player.custom("last-session", LastSessionData.now, LastSessionData.serializedRW).value;
    Assert.Equal(session, kept);
    var data = new AE_Bootup(F.some(kept), F.none<Age>(), F.some(Gender.Female)).crunchy.data.ToDictionary(kv => kv.Key, kv => kv.Value);
    Assert.Equal(("female", "60", "600"), (data["gender"], data["last_activity"], data["last_bootup"]));
  }

  [Fact]
  public void controllerTriggersAndDPadComeAsThrottledStreams() {
    var pad = new InputDevice("pad");
    InputManager.AttachDevice(pad);
    try {
      var triggers = new List<InputController.Trigger>();
      var dpad = new List<InputController.DPad>();
      using (InputController.track(InputController.triggersList, InputController.TRIGGER_RESET_DURATION).subscribe(triggers.Add))
      using (InputController.track(InputController.dpadList, holding: false).subscribe(dpad.Add)) {
        pad.press(InputControlType.RightTrigger);
        pad.press(InputControlType.DPadUp);
        EngineLoop.runFor(0.5f);
      }
      Assert.Equal(new[] { InputController.Trigger.Right, InputController.Trigger.Right }, triggers);
      Assert.Equal(new[] { InputController.DPad.Up }, dpad);
    }
    finally { InputManager.DetachDevice(pad); }
  }

  [Fact]
  public void controlsForTheControllerShowOnlyWhileOneIsConnected() {
    var panel = add<DisableChildrenOnInactiveController>("controller hints");
    var hint = new GameObject("press A");
    hint.transform.SetParent(panel.transform);
    EngineLoop.frame();
    Assert.False(hint.activeSelf);

    var pad = new InputDevice("pad");
    InputManager.AttachDevice(pad);
    Assert.True(hint.activeSelf);
    InputManager.DetachDevice(pad);
    Assert.False(hint.activeSelf);
  }

  class ClickTarget : MonoBehaviour, IPointerDownHandler, IPointerClickHandler {
    public int downs, clicks;
    public void OnPointerDown(PointerEventData eventData) => downs++;
    public void OnPointerClick(PointerEventData eventData) => clicks++;
  }

  [Fact]
  public void theVirtualCursorMovesWithTheStickAndClicksWhatItIsOver() {
    new GameObject("events", typeof(EventSystem));
    var canvas = new GameObject("canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
    var button = new GameObject("button", typeof(RectTransform), typeof(Image), typeof(ClickTarget));
    button.transform.SetParent(canvas.transform);
    button.transform.localPosition = new Vector3(300, 0);
    var cursor = new GameObject("cursor", typeof(ControllerMouseCursor)).GetComponent<ControllerMouseCursor>();
    set(cursor, "cursorSpeed", ScriptableObject.CreateInstance<MouseCursorSpeedVariables>());
    set(cursor, "mouseCursorTransform", new GameObject("arrow", typeof(RectTransform)).transform);
    set(cursor, "canvas", cursor.gameObject.AddComponent<Canvas>());
    var init = new ControllerMouseCursor.Init(cursor, RxRef.a(canvas), 3);
    init.enabled.value = true;

    var pad = new InputDevice("pad");
    InputManager.AttachDevice(pad);
    try {
      pad.press(InputControlType.LeftStickRight);
      EngineLoop.runFor(0.5f);
      Assert.InRange(init.cursorPosition.value.position.x, 250, 350);
      pad.release(InputControlType.LeftStickRight);
      pad.press(InputControlType.Action1);
      EngineLoop.frames(2);
      pad.release(InputControlType.Action1);
      EngineLoop.frame();
      var target = button.GetComponent<ClickTarget>();
      Assert.Equal((1, 1), (target.downs, target.clicks));
    }
    finally { InputManager.DetachDevice(pad); }
  }

  [Fact]
  public void rotateAnimationTurnsEachFrameAndResetsToItsStart() {
    var spinner = add<RotateAnimation>("coin");
    spinner.rotation = new Vector3(0, 0, 90);
    EngineLoop.runFor(1);
    Assert.Equal(90, spinner.transform.localRotation.eulerAngles.z, 0);
    spinner.reset();
    Assert.Equal(Quaternion.identity, spinner.transform.localRotation);
  }
}
