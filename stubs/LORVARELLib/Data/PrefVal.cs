// Stand-in for com.beltelor.LORVARELLib.Data: PrefVal, values kept in UnityEngine.PlayerPrefs.
using System;
using System.Globalization;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  public interface IPrefValueRW<A> {
    A read(string key, A defaultValue);
    void write(string key, A value);
  }

  public static class PrefValRW {
    class Lambda<A> : IPrefValueRW<A> {
      readonly Fn<string, A, A> _read;
      readonly Act<string, A> _write;
      public Lambda(Fn<string, A, A> read, Act<string, A> write) { _read = read; _write = write; }
      public A read(string key, A defaultValue) => PlayerPrefs.HasKey(key) ? _read(key, defaultValue) : defaultValue;
      public void write(string key, A value) => _write(key, value);
    }

    internal static readonly IPrefValueRW<string> str = new Lambda<string>(PlayerPrefs.GetString, PlayerPrefs.SetString);
    internal static readonly IPrefValueRW<int> integer = new Lambda<int>(PlayerPrefs.GetInt, PlayerPrefs.SetInt);
    internal static readonly IPrefValueRW<float> flt = new Lambda<float>(PlayerPrefs.GetFloat, PlayerPrefs.SetFloat);
    internal static readonly IPrefValueRW<uint> uinteger = new Lambda<uint>(
      (k, d) => uint.Parse(PlayerPrefs.GetString(k, d.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture),
      (k, v) => PlayerPrefs.SetString(k, v.ToString(CultureInfo.InvariantCulture))
    );
    internal static readonly IPrefValueRW<bool> boolean = new Lambda<bool>(
      (k, d) => PlayerPrefs.GetInt(k, d ? 1 : 0) != 0, (k, v) => PlayerPrefs.SetInt(k, v ? 1 : 0)
    );

    internal static IPrefValueRW<A> custom<A>(ISerializedRW<A> rw) => new Lambda<A>(
      (k, d) => {
        try { return rw.deserialize(Convert.FromBase64String(PlayerPrefs.GetString(k))).map(i => i.value).getOrElse(d); }
        catch (FormatException) { return d; }
      },
      (k, v) => PlayerPrefs.SetString(k, Convert.ToBase64String(rw.serialize(v).toArray()))
    );

    public static IPrefValueRW<Option<A>> opt<A>(ISerializedRW<A> rw) => custom(SerializedRW.opt(rw));
  }

  public class PrefVal<A> : Ref<A> {
    readonly string key;
    readonly IPrefValueRW<A> rw;
    readonly bool loud;
    readonly A defaultValue;

    public PrefVal(string key, A defaultValue, IPrefValueRW<A> rw, bool loud) {
      this.key = key;
      this.rw = rw;
      this.loud = loud;
      this.defaultValue = defaultValue;
      if (!PlayerPrefs.HasKey(key)) rw.write(key, defaultValue);
    }

    public A value {
      get { return rw.read(key, defaultValue); }
      set {
        if (loud && Log.isDebug) Log.rdebug($"Setting PrefVal '{key}' = {value}");
        rw.write(key, value);
      }
    }

    public RxRef<A> toRxRef() {
      var rx = new RxRef<A>(value);
      rx.subscribe(v => value = v);
      return rx;
    }

    public override string ToString() => $"PrefVal({key}: {value})";
  }

  public class PrefValStorage {
    public PrefVal<A> create<A>(string key, A defaultValue, IPrefValueRW<A> rw, bool persistent = true, bool loud = false) =>
      new PrefVal<A>(key, defaultValue, rw, loud);

    public PrefVal<string> str(string key, string defaultValue, bool immediate = false) => create(key, defaultValue, PrefValRW.str);
    public PrefVal<int> integer(string key, int defaultValue = 0, bool immediate = false) => create(key, defaultValue, PrefValRW.integer);
    public PrefVal<uint> uinteger(string key, uint defaultValue = 0, bool immediate = false) => create(key, defaultValue, PrefValRW.uinteger);
    public PrefVal<float> flt(string key, float defaultValue, bool immediate = false) => create(key, defaultValue, PrefValRW.flt);
    public PrefVal<bool> boolean(string key, bool defaultValue = false, bool immediate = false, bool loud = false) =>
      create(key, defaultValue, PrefValRW.boolean, loud: loud);
    public PrefVal<DateTime> dateTime(string key, DateTime defaultValue, bool immediate = false) =>
      create(key, defaultValue, PrefValRW.custom(SerializedRW.dateTime));
    public PrefVal<Duration> duration(string key, Duration defaultValue, bool immediate = false) =>
      create(key, defaultValue, PrefValRW.custom(Duration.serializedRW));
    public PrefVal<A> custom<A>(string key, A defaultValue, ISerializedRW<A> rw, bool immediate = false) =>
      create(key, defaultValue, PrefValRW.custom(rw));
  }

  public static class PrefVal {
    public static readonly PrefValStorage player = new PrefValStorage();
  }
}
