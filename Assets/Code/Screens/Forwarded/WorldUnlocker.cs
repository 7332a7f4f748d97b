/*
 * Unlocks one locked world at a time on a seven-day cycle, moving round the list from the last
 * world it unlocked. The next unlock time and the last world's name are kept in player prefs.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace Code.Screens.Forwarded {
  public static class WorldUnlocker {
    const int UNLOCK_EVERY_N_DAYS = 7;

    static PrefVal<DateTime> nextUnlockAt => PrefVal.player.dateTime("world-unlocker-next-unlock-at", DateTime.MinValue);
    static PrefVal<string> lastUnlockedWorld => PrefVal.player.str("world-unlocker-last-world", "");

    public static void unlockWorldIfNeeded(ImmutableArray<WorldModel> worlds) {
      // If no world is locked, nothing is written, so the check runs again on every call.
      if (DateTime.Now < nextUnlockAt.value) return;
      foreach (var world in nextWorld(worlds)) {
        var until = DateTime.Now.AddDays(UNLOCK_EVERY_N_DAYS);
        world.unlockTimed(until);
        lastUnlockedWorld.value = world.name;
        nextUnlockAt.value = until;
      }
    }

    public static Option<Tpl<DateTime, WorldModel>> needNotification(ImmutableArray<WorldModel> worlds) =>
      nextWorld(worlds).map(world => F.t(nextUnlockAt.value, world));

    static Option<WorldModel> nextWorld(ImmutableArray<WorldModel> worlds) {
      // With four worlds and the last unlock at index 1, the search tries 2, 3, 0, 1; a name that
      // matches no world gives -1, so the search starts at 0. An empty list skips the loop, so
      // there is no modulo by zero.
      var last = worlds.indexWhere(w => w.name == lastUnlockedWorld.value).getOrElse(-1);
      for (var i = 1; i <= worlds.Length; i++) {
        var world = worlds[(last + i) % worlds.Length];
        if (!world.isUnlocked) return world.some();
      }
      return Option<WorldModel>.None;
    }
  }
}
