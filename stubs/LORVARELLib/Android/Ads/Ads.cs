// Stand-in for com.beltelor.LORVARELLib.Android.Ads: Java ad listeners, the standard banner/interstitial wrappers over Java ad
// objects, and ad targeting values for Java.
using System;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  /// <summary>Java calls the listener's methods by name; the events they raise are read then and run on the main thread.</summary>
  public abstract class BaseAdListener : AndroidJavaProxy {
    protected BaseAdListener(string javaInterface) : base(javaInterface) { }

    protected void invoke(Fn<Action> evt) => ASync.OnMainThread(() => evt()?.Invoke());
    protected void invoke<A>(Fn<Act<A>> evt, A a) => ASync.OnMainThread(() => evt()?.Invoke(a));
    protected void invoke<A, B>(Fn<Act<A, B>> evt, A a, B b) => ASync.OnMainThread(() => evt()?.Invoke(a, b));
  }

  public interface IStandardBanner {
    void load();
    void setVisibility(bool visible);
    void destroy();
  }

  public interface IStandardInterstitial {
    void load();
    bool ready { get; }
    void show();
  }

  public interface IStandardRewarded : IStandardInterstitial {
    event Action<bool> adWatched;
  }

  public class StandardBanner : Binding, IStandardBanner {
    public StandardBanner(AndroidJavaObject java) : base(java) { }

    public void load() => java.Call("load");
    public void setVisibility(bool visible) => java.Call("setVisibility", visible);
    public void destroy() => java.Call("destroy");
  }

  public class StandardInterstitial : Binding, IStandardInterstitial {
    public StandardInterstitial(AndroidJavaObject java) : base(java) { }

    public void load() => java.Call("load");
    public bool ready => java.Call<bool>("ready");
    public void show() => java.Call("show");
  }

  public static class StandardAdsDConsole {
    public static void registerBannerDConsole(this DConsoleRegistrar r, string name, Fn<IStandardBanner> create) {
      var banner = Option<IStandardBanner>.None;
      r.register($"{name}: create", () => { banner = create().some(); });
      r.register($"{name}: load", () => banner, b => b.load());
      r.register($"{name}: show", () => banner, b => b.setVisibility(true));
      r.register($"{name}: hide", () => banner, b => b.setVisibility(false));
      r.register($"{name}: destroy", () => banner, b => b.destroy());
    }

    public static void registerInterstitialDConsole(this DConsoleRegistrar r, string name, Fn<IStandardInterstitial> create) {
      var interstitial = Option<IStandardInterstitial>.None;
      r.register($"{name}: create", () => { interstitial = create().some(); });
      r.register($"{name}: load", () => interstitial, i => i.load());
      r.register($"{name}: ready?", () => interstitial, i => i.ready);
      r.register($"{name}: show", () => interstitial, i => i.show());
    }
  }

  public static class AdTargetingJavaExts {
    public static AndroidJavaObject toJava(this Age age) => new Integer(age.value.toIntClamped());
    public static AndroidJavaObject toJava(this Gender gender) => new Integer((int) gender);
    public static AndroidJavaObject toJava(this Option<Age> age) => age.fold((AndroidJavaObject) null, toJava);
    public static AndroidJavaObject toJava(this Option<Gender> gender) => gender.fold((AndroidJavaObject) null, toJava);
  }
}
