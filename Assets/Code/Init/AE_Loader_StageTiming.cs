/*
 * Analytics event that reports how long one loader stage took and how much loading time has passed
 * in total. Every backend gets the same "loader_timing" name. Google Analytics gets one event
 * labelled with the stage, plus two timings (total and stage) grouped under that stage. Firebase
 * and Flurry get the same three parameters, with both durations in milliseconds.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.GoogleAnalytics;

namespace Assets.Code.Init {
  public class AE_Loader_StageTiming : 
    IConvertableToGAEvent, IConvertableToGATimings, INamedAnalyticsEvent, 
    IFirebaseEvent, IFlurryEvent {
    public readonly string stageName;
    public readonly Duration elapsedStage, elapsedTotal;

    public string eventName => "loader_timing";

    public AE_Loader_StageTiming(string stageName, Duration elapsedStage, Duration elapsedTotal) {
      this.stageName = stageName;
      this.elapsedStage = elapsedStage;
      this.elapsedTotal = elapsedTotal;
    }

    /// <summary>
    /// Only the stage name goes on the event; the durations reach Google Analytics through the
    /// timings conversion below.
    /// </summary>
    GAEvent IConvertableToGAEvent.toGA() => new GAEvent(eventName, label: stageName);

    IEnumerable<GATiming> IConvertableToGATimings.toGA() => new[] {
      new GATiming(eventName, "total", elapsedTotal.millis, subCategory: stageName),
      new GATiming(eventName, "stage", elapsedStage.millis, subCategory: stageName) 
    };

    /// <summary>
    /// Durations are numeric parameters. The stage name goes through firebaseParam with
    /// KeepLeftSide, so any trimming keeps its start.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent
        .createEmptyParams()
        .addAnd("stage_name", this.stageName.firebaseParam(FirebaseEvent.Trim.KeepLeftSide))
        .addAnd("elapsed_stage", FirebaseEvent.param(this.elapsedStage.millis))
        .addAnd("elapsed_total", FirebaseEvent.param(this.elapsedTotal.millis));

    /// <summary>
    /// Flurry parameters are all strings, so the millisecond counts are formatted with ToString
    /// here.
    /// </summary>
    public IDictionary<string, string> flurryParams() => FlurryEvent.createEmptyParams()
      .addAnd("stage_name", this.stageName)
      .addAnd("elapsed_stage", this.elapsedStage.millis.ToString())
      .addAnd("elapsed_total", this.elapsedTotal.millis.ToString())
    ;
  }
}
