/*
 * Keeps a set of unlocked pony items persisted under the prefs key given to the constructor. The
 * set is loaded once on construction, and the whole '|'-joined list is rewritten on each new
 * unlock. Membership follows PonyItemData's equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Init;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonyUnlockables {
    /** A list of currently unlocked ponyItems (persisted) */
    readonly HashSet<PonyItemData> unlockedItems = new HashSet<PonyItemData>();
    readonly string prefsName;


    public PonyUnlockables(string prefsName) {
      this.prefsName = prefsName;
      loadPrefs();
    }

    public bool isUnlocked(PonyItemData item) {
      return unlockedItems.Contains(item);
    }

    public void unlock(PonyItemData item) {
      // Unlocking an item already present does not write prefs again.
      if (unlockedItems.Contains(item)) return;
      unlockedItems.Add(item);
      savePrefs();
    }

    void loadPrefs() {
      var items = PlayerPrefs.GetString(prefsName, "");
      try {
        // Empty entries are skipped, so an empty string loads no items; items parsed before a
        // failing entry stay in the set, because the sequence is added one at a time.
        var itemList = items.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(item => new PonyItemData(item));
        foreach (var d in itemList) {
          unlockedItems.Add(d);
        }
      }
      catch (Exception ex) {
        Log.error("Failed parsing PonyUnlockables. data: " + items);
        if (Log.isDebug) Log.error(ex);
      }
    }

    void savePrefs() {
      var prefs = string.Join(
        "|",
        unlockedItems
          .Select(it => it.serialize())
          .ToArray()
      );
      PlayerPrefs.SetString(prefsName, prefs);
      PlayerPrefs.Save();
    }
  }

}
