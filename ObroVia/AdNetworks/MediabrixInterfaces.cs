using System;

namespace com.beltelor.ObroVia.AdNetworks {
  public interface IMediabrixAPI {
    void load(string zone);
    void show(string target);
  }

  /// <summary>MediaBrix's ad events, each with its zone (target).</summary>
  public interface MediabrixAdEventListener {
    /// <summary>
    /// apiInitialized differs from the rest: its string is the startup status, not a zone.
    /// </summary>
    event Act<string> apiInitialized, adRewardConfirmation, adClosed, adReady, adUnavailable, adShown, adClicked;
  }
}
