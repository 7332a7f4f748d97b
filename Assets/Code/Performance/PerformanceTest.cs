/*
 * Measures how long each physics step takes and draws the longest recent time as a vertical bar.
 * FixedUpdate marks a start time through beginPhysics. A coroutine resumed after each fixed update
 * calls endPhysics, which records the elapsed real time and keeps the maximum in lastDiff. OnGUI
 * resets the recording flags, so the maximum restarts from the next measured step after each GUI
 * pass.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
// http://answers.unity3d.com/questions/507300/how-long-the-physics-timesteps-take-to-execute.html

namespace Assets.Code.Performance
{

    class PerformanceTest : MonoBehaviour
    {
        private bool startedRecording = false;
        private bool physicsStarted;
        private int physicsStep;
        private float physicsStart;
        private float lastDiff;
        private static readonly WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        internal void Start()
        {
            // test that executes AFTER fixedupdate
            DontDestroyOnLoad(this.gameObject);            
            StartCoroutine(test());
        }

        IEnumerator test()
        {
            while (true)
            {
                yield return waitForFixedUpdate; // runs after fixedupdate
                this.endPhysics();
            }
        }          

        internal void FixedUpdate()
        {
            beginPhysics();
        }

        void log(string text)
        {
            Debug.Log(physicsStep + " " + text);
        }

        void beginPhysics()
        {
            physicsStep++;
            if (physicsStarted)
            {
                // A step still marked as started is closed here, so the time up to this next step
                // also counts as a measurement.
                endPhysics();
            }
            physicsStarted = true;
            physicsStart = Time.realtimeSinceStartup;
        }

        void endPhysics()
        {
            if (physicsStarted)
            {
                float now = Time.realtimeSinceStartup;
                float diff = now - physicsStart;

                // The first measurement after a reset replaces lastDiff; later ones only raise it.
                if (!startedRecording)
                {
                    startedRecording = true;
                    lastDiff = diff;
                }
                else
                {
                    lastDiff = Mathf.Max(lastDiff, diff);
                }
            }
        }

        public void OnGUI()
        {
            startedRecording = false;
            physicsStarted = false;

            // Seconds become the bar height in pixels at 100,000 per second. For example, 0.0015 s
            // gives 150, which is halfway from green to red and fully opaque; below 50 the bar is
            // invisible.
            float ms = lastDiff*1000*100;
            Color color = Color.Lerp(Color.green, Color.red, Mathf.InverseLerp(100,200,ms));
            color.a = Mathf.InverseLerp(50, 150, ms);
            GUIDrawRect(new Rect(10, 10, 10, ms), color);
        }



        static GUIStyle _staticRectStyle;

        // Note that this function is only meant to be called from OnGUI() functions.
        public static void GUIDrawRect(Rect position, Color color)
        {
            // The style is built once on the white texture so GUI.color alone sets the fill;
            // GUI.color is reset to white afterwards so later GUI drawing is not tinted.
            if (_staticRectStyle == null)
            {
                _staticRectStyle = new GUIStyle();
                _staticRectStyle.normal.background = Texture2D.whiteTexture;
            }

            GUI.color = color;
            GUI.Box(position, GUIContent.none, _staticRectStyle);
            GUI.color = Color.white;
        }
    }
}
