/*
 * Defines one analytics event type per tracked user action. Each type captures its data once in
 * readonly fields at construction and renders it on demand for up to three backends: a GA event or
 * app view through toGA, a Firebase dictionary of string, long or double values through
 * firebaseParams, and a Flurry dictionary of strings through flurryParams. Each parameter builder
 * starts from that backend's createEmptyParams and chains addAnd, or addOptAnd for optional
 * values. AE_LevelEvent holds the level parameter shared by its two subclasses, which extend the
 * base dictionaries. Instances share no state, so the render methods can be called in any order
 * and any number of times.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Init {
  /// <summary>
  /// Reports an attempt to unlock a car. The GA action joins the method string and the outcome
  /// word: for example, RewardedAd with successful false gives "rewarded failure". The car name is
  /// the GA label.
  /// </summary>
  public class AE_CarUnlockedByUser : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "car_unlocked_by_user";

    public readonly string carName;
    public readonly Method method;
    public readonly bool successful;
    public readonly int price;
    /// <summary>
    /// Firebase receives this duration as a millisecond count, while Flurry receives the Duration's
    /// own s() text, so the two backends get different formats.
    /// </summary>
    public readonly Duration timeRemaining;

    /// <summary>
    /// The parameter order differs from the field declaration order: successful comes first and
    /// carName last. Positional callers must follow the constructor, not the field list.
    /// </summary>
    public AE_CarUnlockedByUser(
      bool successful, Duration timeRemaining, int price, Method method, string carName
    ) {
      this.successful    = successful;
      this.timeRemaining = timeRemaining;
      this.price         = price;
      this.method        = method;
      this.carName       = carName;
    }

    public GAEvent toGA() => new GAEvent(
      eventName, $"{method.s(Method_.str)} {(successful ? "success" : "failure")}", carName
    );

    /// <summary>
    /// Numbers stay numeric for Firebase: price is widened to long, and time_remaining is the
    /// millisecond count. The bool goes through s(), the same text conversion Flurry uses.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("car_name", carName.firebaseParam()) 
       .addAnd("method", method.s(Method_.str).firebaseParam()) 
       .addAnd("successful", successful.s().firebaseParam()) 
       .addAnd("price", price.toLong().firebaseParam()) 
       .addAnd("time_remaining", timeRemaining.millis.toLong().firebaseParam()); 

    /// <summary>
    /// Every Flurry value must be a string, so price and the duration are converted with s().
    /// </summary>
    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("car_name", carName) 
       .addAnd("method", method.s(Method_.str)) 
       .addAnd("successful", successful.s()) 
       .addAnd("price", price.s()) 
       .addAnd("time_remaining", timeRemaining.s()); 

    /// <summary>
    /// Byte-backed, and each member needs a matching case in Method_.str.
    /// </summary>
    public enum Method : byte {
      Coins, RewardedAd 
    }

    public static class Method_ {
      /// <summary>
      /// Maps each Method to the lowercase text sent to all three backends. Coins becomes "coins"
      /// and RewardedAd becomes "rewarded".
      /// </summary>
      public static readonly Str<Method>
        str = new Str.LambdaStr<Method>(m => {
          switch (m) {
            case Method.Coins:         return "coins";
            case Method.RewardedAd: return "rewarded";
            // Any value without a case, such as a new enum member or a byte cast outside the
            // defined range, makes every render of this event throw.
            default: throw new ArgumentOutOfRangeException(nameof(m), m, null);
          }
        });
    }
  }

  /// <summary>
  /// The success flag is spelled "success"/"failure" in GA, but Firebase and Flurry get
  /// bool.ToString, which yields "True"/"False".
  /// </summary>
  public class AE_IAPPurchase : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "iap_purchase";
    public readonly string analyticsId;
    public readonly bool success;

    public AE_IAPPurchase(string analyticsId, bool success) {
      this.analyticsId = analyticsId;
      this.success     = success;
    }

    public GAEvent toGA() => new GAEvent(eventName, success ? "success" : "failure", analyticsId);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("id",      analyticsId.firebaseParam()) 
       .addAnd("success", success.ToString().firebaseParam()); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("id",      analyticsId) 
       .addAnd("success", success.ToString()); 
  }

  public class AE_RVWatchedForWorld : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "rv_watched_for_world";
    public readonly string worldName;

    public AE_RVWatchedForWorld(string worldName) {
      this.worldName = worldName;
    }

    /// <summary>
    /// Only the label is given, so the GA action is left at GAEvent's default for that parameter.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, label: worldName);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("world_name", worldName.firebaseParam()); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("world_name", worldName);
  }

  /// <summary>
  /// Implements IConvertableToGAAppView rather than the event interface. GA therefore records an
  /// app view keyed by the screen name, and eventName is used only by Firebase and Flurry.
  /// </summary>
  public class AE_ScreenView : IConvertableToGAAppView, IFirebaseEvent, IFlurryEvent {
    public string eventName => "game_screen_view";
    public readonly string screenName;

    public AE_ScreenView(string screenName) {
      this.screenName = screenName;
    }

    public GAAppView toGA() => new GAAppView(screenName);
    
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("name", screenName.firebaseParam(FirebaseEvent.Trim.JustTrim)); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("name", screenName); 

    /// <summary>
    /// Readable form for logs, for example "AE_ScreenView(Menu)".
    /// </summary>
    public override string ToString() => $"{nameof(AE_ScreenView)}({screenName})";
  }

  public class AE_OnTrigger : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "on_trigger";
    public readonly string action;
    public readonly string label;

    public AE_OnTrigger(string action, string label) {
      this.action = action;
      this.label = label;
    }

    public GAEvent toGA() => new GAEvent(eventName, action, label);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("action", action.firebaseParam())       
       .addAnd("label", label.firebaseParam()); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("action", action) 
       .addAnd("label", label); 
  }

  /// <summary>
  /// The only event here that also implements ICrunchyEvent. The URL is passed to GA as the action.
  /// </summary>
  public class AE_LinkClicked : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public string eventName => "link_clicked";
    public readonly string url;

    public AE_LinkClicked(string url) {
      this.url = url;
    }

    public GAEvent toGA() => new GAEvent(eventName, url);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("url", url.firebaseParam(FirebaseEvent.Trim.Nothing)); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("url", url); 

    /// <summary>
    /// A new CrunchyData with type "link" and a one-entry url map is built on every read of this
    /// property.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData("link", new Dictionary<string, string> {{"url", url}});
  }

  /// <summary>
  /// Shared base for level events. It holds the level label and puts the "level" key first in both
  /// dictionaries. Subclasses supply eventName and any GA conversion, and overrides should start
  /// from base so that "level" is kept.
  /// </summary>
  public abstract class AE_LevelEvent : IFirebaseEvent, IFlurryEvent {
    public readonly string levelLabel;

    protected AE_LevelEvent(string levelLabel) {
      this.levelLabel = levelLabel;
    }

    public abstract string eventName { get; }

    public virtual IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("level", levelLabel.firebaseParam()); 

    public virtual IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("level", levelLabel); 
  }

  public class AE_LevelStarted : AE_LevelEvent, IConvertableToGAEvent {
    public override string eventName => "level_started";

    public AE_LevelStarted(string levelLabel) : base(levelLabel) { }

    /// <summary>
    /// The action is always "Started", and the level label is the GA label.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, "Started", levelLabel);
  }

  /// <summary>
  /// Implements the plural GA interface because one finish can produce up to three GA events.
  /// </summary>
  public class AE_LevelFinished : AE_LevelEvent, IConvertableToGAEvents {
    public override string eventName => "level_finished";
    public readonly bool won;
    public readonly float averageFPS;
    public readonly Option<int> triesUntilFirstCompletion;

    public AE_LevelFinished(
      string levelLabel, bool won, float averageFps, Option<int> triesUntilFirstCompletion
    ) : base(levelLabel) {
      this.won                    = won;
      averageFPS                  = averageFps;
      this.triesUntilFirstCompletion = triesUntilFirstCompletion;
    }

    /// <summary>
    /// Always emits the Won/Lost event. The foreach over the Option runs zero or one times, so the
    /// tries event and the FPS event are added only when triesUntilFirstCompletion has a value.
    /// When it is empty, no FPS is reported to GA either.
    /// </summary>
    public IEnumerable<GAEvent> toGA() {
      var ret = ImmutableList.Create(new GAEvent(eventName, won ? "Won" : "Lost", levelLabel));
      foreach (var tries in triesUntilFirstCompletion) {
        ret = ret.Add(new GAEvent(eventName, "tries_till_first_completion "+levelLabel, tries.ToString()));
        // The cast truncates the float, and the following integer divide and multiply round down
        // to a multiple of 5. For example, 47.9 becomes 47, then 9, then 45, giving the label
        // "45-50".
        var fpsBracketed = (int)averageFPS;
        fpsBracketed /= 5; fpsBracketed *= 5;
        ret = ret.Add(new GAEvent(eventName, "avg_fps "+levelLabel, $"{fpsBracketed}-{fpsBracketed+5}"));
      }
      return ret;
    }

    /// <summary>
    /// Firebase receives the raw float FPS, not the 5-wide bucket sent to GA. The tries key here is
    /// "tries_for_1st_completion" while Flurry uses "tries_until_first_completion". addOptAnd adds
    /// the key only when the Option has a value.
    /// </summary>
    public override IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      base.firebaseParams()
       .addAnd("won", won.ToString().firebaseParam()) 
       .addAnd("average_fps", FirebaseEvent.param(averageFPS)) 
       .addOptAnd("tries_for_1st_completion", triesUntilFirstCompletion.map(a => FirebaseEvent.param(a)));

    /// <summary>
    /// averageFPS.ToString formats the unbucketed float using the current culture.
    /// </summary>
    public override IDictionary<string, string> flurryParams() =>
      base.flurryParams()
       .addAnd("won", won.ToString()) 
       .addAnd("average_fps", averageFPS.ToString()) 
       .addOptAnd("tries_until_first_completion", triesUntilFirstCompletion.map(a => a.ToString()));
  }

  public class AE_ParentalGate : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "parental_gate";

    public readonly bool passed;

    public AE_ParentalGate(bool passed) {
      this.passed = passed;
    }  

    /// <summary>
    /// Only an action ("Success"/"Failed") is sent to GA; no label is given.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, passed ? "Success" : "Failed"); 

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("passed", passed.ToString().firebaseParam()); 

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("passed", passed.ToString()); 
  }

  public class AE_UIButtonClick : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "ui_button_click";

    public readonly string button;
    public readonly Option<string> context;

    /// <summary>
    /// context defaults to null and is wrapped with F.opt. Everything below reads it only through
    /// the Option.
    /// </summary>
    public AE_UIButtonClick(string button, string context = null) {
      this.button = button;
      this.context = F.opt(context);
    }

    /// <summary>
    /// getOrNull turns an absent context into a null GA label.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, button, context.getOrNull());

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("button", button.firebaseParam())
       .addOptAnd("context", context.map(c => c.firebaseParam()));

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("button", button)
       .addOptAnd("context", context);
  }

  public class AE_ClaimDailyReward : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "claim_daily_reward";

    public readonly uint day;

    public AE_ClaimDailyReward(uint day) {
      this.day = day;
    }

    /// <summary>
    /// The GA action embeds the day number, for example "Day 3".
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, $"Day {day}");

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("day", day.toLong().firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("day", day.ToString());
  }

  public class AE_Generic : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    /// <summary>
    /// Member names are sent verbatim as event names, so renaming a member changes what the
    /// backends record.
    /// </summary>
    public enum Kind { consent_seen, consent_complete, age_gate_complete }

    public readonly Kind kind;

    public AE_Generic(Kind kind) {
      this.kind = kind;
    }

    /// <summary>
    /// For example, Kind.age_gate_complete gives the event name "age_gate_complete".
    /// </summary>
    public string eventName => kind.ToString();

    /// <summary>
    /// GA groups all kinds under the fixed category "generic", with the kind as the action.
    /// </summary>
    public GAEvent toGA() => new GAEvent("generic", eventName);

    /// <summary>
    /// The kind itself is the whole signal, so both parameter dictionaries stay empty.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() => FirebaseEvent.createEmptyParams();

    public IDictionary<string, string> flurryParams() => FlurryEvent.createEmptyParams();
  }

  public class AE_CarSelected : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "car_selected";

    public readonly string carId;

    public AE_CarSelected(string carId) {
      this.carId = carId;
    }

    public GAEvent toGA() => new GAEvent(eventName, carId);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("car", carId.firebaseParam());

    public IDictionary<string, string> flurryParams() => FlurryEvent.createEmptyParams().addAnd("car", carId);
  }

  public class AE_WorldSelected : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "world_selected";

    public readonly string world;
    public readonly bool locked;

    public AE_WorldSelected(string world, bool locked) {
      this.world = world;
      this.locked = locked;
    }

    /// <summary>
    /// The world is the GA action, and the lock state is the label: "Locked" or "Unlocked".
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, world, locked ? "Locked" : "Unlocked");

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("world", world.firebaseParam())
       .addAnd("locked", locked.ToString().firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("world", world).addAnd("locked", locked.ToString());
  }

  public class AE_NotEnoughCoins : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public string eventName => "not_enough_coins";

    public readonly string context, item;

    public AE_NotEnoughCoins(string context, string item) {
      this.context = context;
      this.item = item;
    }

    public GAEvent toGA() => new GAEvent(eventName, context, item);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("context", context.firebaseParam())
       .addAnd("item", item.firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("context", context).addAnd("item", item);
  }

  /// <summary>
  /// Reports a world unlock attempt. Unlike the car event, Method goes out through enum ToString,
  /// so Coins is sent as "Coins" rather than lowercase.
  /// </summary>
  public class AE_WorldUnlockConfirmation : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent {
    public enum Method { Coins }

    public string eventName => "world_unlock_confirmation";

    public readonly string world;
    public readonly Method method;
    public readonly bool success;
    public readonly int price;

    public AE_WorldUnlockConfirmation(string world, Method method, bool success, int price) {
      this.world = world;
      this.method = method;
      this.success = success;
      this.price = price;
    }

    /// <summary>
    /// The GA action packs world and method with a pipe, for example "W|Coins". The label carries
    /// the outcome as "Success" or "Failed".
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, $"{world}|{method}", success ? "Success" : "Failed");

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
       .addAnd("world", world.firebaseParam())
       .addAnd("method", method.ToString().firebaseParam())
       .addAnd("success", success.ToString().firebaseParam())
       .addAnd("price", ((long) price).firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
       .addAnd("world", world).addAnd("method", method.ToString())
       .addAnd("success", success.ToString()).addAnd("price", price.ToString());
  }
}
