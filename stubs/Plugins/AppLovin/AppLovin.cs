// Stand-in for the AppLovin Unity SDK: an SDK with no fill; load requests answer "failed" to the listener object next frame.
using System;
using UnityEngine;

public class AppLovin {
  static AppLovin plugin;
  string listener;

  public static AppLovin getDefaultPlugin() => plugin ?? (plugin = new AppLovin());

  public void setAdListener(string gameObjectName) => listener = gameObjectName;
  public void setSdkKey(string sdkKey) { }
  public void initializeSdk() { }

  public void preloadInterstitial() => answerNextFrame("LOADINTERFAILED");
  public bool hasPreloadedInterstitial() => false;
  public void showInterstitial() { }

  public void loadIncentInterstitial() => answerNextFrame("LOADREWARDEDFAILED");
  public bool isIncentInterstitialReady() => false;
  public void showIncentInterstitial() { }

  void answerNextFrame(string evt) {
    Action send = null;
    send = () => {
      EngineLoop.beforeFrame -= send;
      var go = listener == null ? null : GameObject.Find(listener);
      if (go != null) EngineLoop.send(go, "onAppLovinEventReceived", evt);
    };
    EngineLoop.beforeFrame += send;
  }
}
