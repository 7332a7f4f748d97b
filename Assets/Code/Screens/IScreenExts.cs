/*
 * Helpers over IScreen that build an analytics name and test whether a screen's type is in a list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Screens.enums;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens {
  public static class IScreenExts {
    /// <summary>
    /// Joins the base name and suffix with a single space separator through joinOpt.
    /// </summary>
    public static string analyticsScreenName(this IScreen screen) => 
      screen.baseScreenName.joinOpt(screen.nameSuffix, " ");

    /// <summary>
    /// Generic over the collection type so callers can pass any enumerable of screen types.
    /// </summary>
    public static bool isScreenNameInList<C>(this IScreen screen, C list) 
    where C : IEnumerable<ScreensEnum> => list.Contains(screen.screenType);
  }
}
