/*
 * Starts data monetization only when both consent flags are true; otherwise it logs at debug level
 * and returns. With consent, once the advertising id future completes, it only logs at info level
 * that there are no data partners to hand the id, short-format birth date and gender to.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;

namespace com.beltelor.ObroVia {
  public static class ObroViaDataMonetization {
    public static void init(
      bool userAllowsDataCollection, bool dataCollectionAllowed, DateTime dateOfBirth, Gender gender,
      LORVARELAnalytics analytics, Future<Option<string>> advertisingId
    ) {
      if (!userAllowsDataCollection || !dataCollectionAllowed) {
        if (Log.isDebug) Log.rdebug($"[{nameof(ObroViaDataMonetization)}] data collection not allowed, not starting.");
        return;
      }
      advertisingId.onComplete(id => {
        if (Log.isInfo) Log.info($"[{nameof(ObroViaDataMonetization)}] no data partners to hand {id}, {dateOfBirth:d}, {gender} to.");
      });
    }
  }
}
