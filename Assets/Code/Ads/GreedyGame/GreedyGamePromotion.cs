/*
 * Holds a promotion set up in the inspector and hands out its assets only for listed countries.
 * initFor checks the given code against countryCodes and, on a match, bundles the logo, promo car
 * and two click-forwarder prefabs into an Init; any other code yields none.
 */
using System;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Ads.GreedyGame {
  /// <summary>A sponsor's promotion shown in the menus.</summary>
  [Serializable]
  public class GreedyGamePromotion {
    public static readonly Duration PROMO_SCREEN_TIMEOUT = 5.seconds();

    [SerializeField] string[] countryCodes;
    [SerializeField] LogoUIBinding logo;
    [SerializeField] CarBinding promoCar;
    [SerializeField] UIClickForwarder carUnlockButtonPrefab, carUnlockPromoScreenPrefab;

    /// <summary>
    /// The match is exact and case-sensitive: with countryCodes {"DE"}, "de" gives none.
    /// </summary>
    public Option<Init> initFor(string countryCode) =>
      countryCodes.Contains(countryCode).opt(new Init(logo, promoCar, carUnlockButtonPrefab, carUnlockPromoScreenPrefab));

    /// <summary>
    /// Read-only bundle returned by initFor; each field is copied from the serialized field of the
    /// same name.
    /// </summary>
    public class Init {
      /// <summary>Shown on the start screen instead of the game's own logo.</summary>
      public readonly LogoUIBinding logo;
      public readonly CarBinding promoCar;
      public readonly UIClickForwarder carUnlockButtonPrefab, carUnlockPromoScreenPrefab;

      public Init(
        LogoUIBinding logo, CarBinding promoCar,
        UIClickForwarder carUnlockButtonPrefab, UIClickForwarder carUnlockPromoScreenPrefab
      ) {
        this.logo = logo;
        this.promoCar = promoCar;
        this.carUnlockButtonPrefab = carUnlockButtonPrefab;
        this.carUnlockPromoScreenPrefab = carUnlockPromoScreenPrefab;
      }
    }
  }
}
