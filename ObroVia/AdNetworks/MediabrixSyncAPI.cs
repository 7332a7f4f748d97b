/*
 * Wraps a MediaBrix API that may still be initializing, so load and show can be called at any
 * time. Each call runs at once if the future already holds the API. Otherwise it is queued with
 * onComplete and runs once initialization completes.
 */
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.ObroVia.AdNetworks {
  public class MediabrixSyncAPI : IMediabrixAPI {
    public readonly Future<MediabrixAPI> apiFuture;

    public MediabrixSyncAPI(Future<MediabrixAPI> apiFuture) {
      this.apiFuture = apiFuture;
    }

    public void load(string zone) {
      // The loop body runs only when the value is present, and its return skips the scheduling
      // below.
      foreach (var api in apiFuture.value) {
        api.load(zone);
        return;
      }

      if (Log.isDebug) Log.rdebug($"Scheduling load for {nameof(MediabrixSyncAPI)} {zone}");
      apiFuture.onComplete(api => {
        if (Log.isDebug) Log.rdebug($"Executing scheduled load for {nameof(MediabrixSyncAPI)} {zone}");
        api.load(zone);
      });
    }

    public void show(string target) {
      foreach (var api in apiFuture.value) {
        api.show(target);
        return;
      }

      if (Log.isDebug) Log.rdebug($"Scheduling show for {nameof(MediabrixSyncAPI)} {target}");
      apiFuture.onComplete(api => {
        if (Log.isDebug) Log.rdebug($"Executing scheduled show for {nameof(MediabrixSyncAPI)} {target}");
        api.show(target);
      });
    }
  }
}
