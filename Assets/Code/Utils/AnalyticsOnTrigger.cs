/*
 * Reports an analytics event with the configured action and label when a body or wheel collider
 * enters this 2D trigger, at most once per cooldown seconds. The static analytics field must be
 * set before anything triggers.
 */
using Assets.Code.Init;
using com.beltelor.ObroVia.Analytics;
using UnityEngine;

namespace Assets.Code.Utils {
public class AnalyticsOnTrigger : MonoBehaviour
{
    public static LORVARELAnalytics analytics;
    public string action;
    public string label;
    public float cooldown = 1;
    /// <summary>
    /// Starts at float.MinValue so the very first contact always passes the cooldown check.
    /// </summary>
    private float lastTrigger = float.MinValue;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!enabled) return;
        if (Time.time - lastTrigger < cooldown) return;
        if (collision.gameObject.layer == (int) SRLayers.Body || collision.gameObject.layer == (int) SRLayers.Wheel)
        {
            lastTrigger = Time.time;
            analytics.report(new AE_OnTrigger(action, label));
        }
        
    }
}
}
