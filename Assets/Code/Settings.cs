/*
 * Keeps player preferences as reactive references backed by stored prefs, and decides whether
 * advertising ids may be collected. DataCollectionAllowed wraps that decision in a value type
 * whose equality depends on its single flag.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code {
  static class Settings {
    /// <summary>
    /// Each setting is stored under its own key and defaults to true, except accelerometer
    /// controls, which default to false.
    /// </summary>
    public static readonly com.beltelor.LORVARELLib.Reactive.IRxRef<bool> 
      soundsEnabled = PrefVal.player.boolean("sounds-enabled", true, loud: true).toRxRef()
      , musicEnabled = PrefVal.player.boolean("music-enabled", true, loud: true).toRxRef()
      , localNotificationsEnabled = PrefVal.player.boolean("local-notifications-enabled", true, loud: true).toRxRef()
      , accelerometerControls = PrefVal.player.boolean("accelerometer-controls", default, loud: true).toRxRef()
      , userAllowsDataCollection = PrefVal.player.boolean("data-collection", true, loud: true).toRxRef()
    ;

    /// <summary>
    /// Should ads/analytics send and store advertising ids?
    /// Ads/analytics must store user choice if they should store advertising id.
    /// </summary>
    public static DataCollectionAllowed dataCollectionAllowed(Option<Age> ageOpt) => 
      new DataCollectionAllowed(Parts.obrovia_ads && ageOpt.fold(true, age => age >= Age.age13));
  }
  
  /// <summary>
  /// dataCollectionAllowed sets value true only when the obrovia_ads part is on and the age is
  /// unknown or at least age13. An empty age option counts as allowed; a younger age does not.
  /// </summary>
  public struct DataCollectionAllowed : IEquatable<DataCollectionAllowed> {
    public readonly bool value;
    
    public DataCollectionAllowed(bool value) {
      this.value = value;
    }

    public bool Equals(DataCollectionAllowed other) => value == other.value;

    public override bool Equals(object obj) {
      if (obj == null) return false;
      // Null and boxed values of other types compare unequal; a boxed DataCollectionAllowed is
      // unboxed and compared by its flag.
      return obj is DataCollectionAllowed && Equals((DataCollectionAllowed) obj);
    }

    public override int GetHashCode() => value.GetHashCode();

    public static bool operator ==(DataCollectionAllowed left, DataCollectionAllowed right) => left.Equals(right);
    public static bool operator !=(DataCollectionAllowed left, DataCollectionAllowed right) => !left.Equals(right);

    public override string ToString() => $"{nameof(value)}: {value}";
  }
}
