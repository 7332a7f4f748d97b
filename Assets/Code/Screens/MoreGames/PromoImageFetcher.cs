/*
 * Starts a cancellable download of a URL as a Texture2D and, only when debug logging is on, logs
 * its start and its result under a scope naming the URL.
 */
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Log = com.beltelor.LORVARELLib.Logger.Log;

namespace Assets.Code.Screens.MoreGames {
  public class PromoImageFetcher {
    public static Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>> fetch(Url url) {
      var future = ASync.asTexture(ASync.wwwFuture(new WWW(url)));
      if (Log.isDebug) {
        var log = Log.defaultLogger.withScope($"{nameof(PromoImageFetcher)}#{nameof(fetch)}({url})");
        log.debug("start");
        // The handler is attached to the inner future, so cancelled and failed results are logged
        // as well as textures.
        future.value.onComplete(result => log.debug($"completed: {result}"));
      }
      return future;
    }
  }
}
