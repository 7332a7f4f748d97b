using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using Assets.Code.Animation.Helpers;
using Assets.Code.Cars;
using Assets.Code.Compat.Common;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.DevConsole;
using Assets.Code.GameLevel.Level;
using Assets.Code.GameLevel.Level.LevelFactory;
using Assets.Code.GameLevel.Level.LevelResult;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Json;
using com.beltelor.LORVARELLib.Json;
using Assets.Code.Models;
using Assets.Code.Rx;
using Assets.Code.Sounds;
using Assets.Code.Sounds.Impl;
using Assets.Code.Scenes;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Daily;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Extensions;
using Assets.Code.Screens.Interstitial;
using com.beltelor.ObroVia.Analytics;
using Assets.Code.Screens.Level;
using Assets.Code.Screens.LevelSelect;
using Assets.Code.Screens.Lottery;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Screens.Start;
using Assets.Code.Screens.Unlock;
using Assets.Code.Screens.WorldSelect;
using com.beltelor.LORVARELLib.Animation;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Scroll;
using com.beltelor.ObroVia.Components.MouseCursor;
using com.beltelor.ObroVia.Computations;
using com.beltelor.ObroVia.Cts;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Registry;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.sweet_pricing.ranges;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.ObroVia.LORVARELLib;
using com.beltelor.LORVARELLib.Components.DOTween;
using com.beltelor.LORVARELLib.Components.DOTween.Debug;
using com.beltelor.LORVARELLib.Components.DOTween.UIParticles;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Concurrent.ImmutableArrayExts;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions.InputExts;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;
using Rnd = System.Random;
using AnalyticsSystem = com.beltelor.ObroVia.Analytics.AnalyticsSystem;
using Object = UnityEngine.Object;
using BundleInfo = com.beltelor.LORVARELActivities.BundleInfo;
using com.beltelor.LORVARELLib.Debug;
using com.beltelor.LORVARELLib.Unity.Reactive;
using Logger = com.beltelor.LORVARELLib.Logger.Logger;
using Log = com.beltelor.LORVARELLib.Logger.Log;
using LogLevel = com.beltelor.LORVARELLib.Logger.LogLevel;
using com.beltelor.LORVARELLib.Network;
using com.beltelor.LORVARELLib.Reactive.Util;
using com.beltelor.LORVARELLib.Sound;
using Assets.Code.Service;
using BMBlurScript = com.beltelor.LORVARELLib.Components.BMBlurScript;
using Debug = com.beltelor.LORVARELLib.Logger.Debug;

namespace Assets.Code.Init {
  public struct StageReporting<A> {
    public Act<A> start;
    public Act<A> finish;

    public StageReporting(Act<A> start, Act<A> finish) {
      this.start = start;
      this.finish = finish;
    }
  }

  public struct SweetPricingInit {
    public readonly ISweetPricing agent;
    public readonly StoreId storeId;
    public readonly Future<Variant> variant;

    public SweetPricingInit(ISweetPricing agent, StoreId storeId) {
      this.agent = agent;
      this.storeId = storeId;

      variant = agent.fetch(storeId);
    }

    public Option<SweetPricingInitialized> toInitialized(IEnumerable<IAP> iaps) {
      var agent = this.agent;
      return variant.value.map(v => 
        new SweetPricingInitialized(agent, v, iaps.toSweetPricingProperties(v))
      );
    }
  }
}
