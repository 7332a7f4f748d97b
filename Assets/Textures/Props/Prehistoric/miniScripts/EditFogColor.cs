/*
 * Changes the scene's global fog in RenderSettings toward serialized targets, either instantly or
 * tweened over a given number of seconds. Entering any 2D trigger sets the fog colour, with no
 * filtering on the entering object. SetGlobalFog and SetFogColor apply their values at once.
 * ColorTween and FogModeTween start coroutines that blend each frame from the fog values read at
 * their start toward the targets.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Components.Interfaces;
using System.Collections;

namespace Assets.Textures.Props.Prehistoric.miniScripts
{
    public class EditFogColor : MonoBehaviour, IMB_OnTriggerEnter2D
    {

        [SerializeField]
        Color color;

        [SerializeField]
        FogMode fogMode;

        [SerializeField]
        float fogDensity;

        [SerializeField]
        float startFog;

        [SerializeField]
        float endFog;

        public void OnTriggerEnter2D(Collider2D other)
        {
            RenderSettings.fogColor = color;
        }

        public void SetGlobalFog()
        {
            RenderSettings.fogMode = fogMode;

            RenderSettings.fogDensity = fogDensity;

            RenderSettings.fogStartDistance = startFog;

            RenderSettings.fogEndDistance = endFog;
        }

        public void SetFogColor()
        {
            RenderSettings.fogColor = color;
        }

        public void ColorTween(float seconds)
        {
            StartCoroutine(TweenColor(seconds));
        }

        public void FogModeTween(float seconds)
        {
            StartCoroutine(TweenFogMode(seconds));
        }

        private IEnumerator TweenColor(float seconds)
        {
            Color originalColor = RenderSettings.fogColor;

            // Lerp(color, originalColor, 1 - p) gives the original colour at p = 0 and the target
            // at p = 1. For example, p = 0.25 yields 75% original and 25% target.
            foreach (Percentage p in new CoroutineInterval(seconds.seconds()))
            {
                RenderSettings.fogColor = Color.Lerp(color, originalColor, 1 - p.value);
                yield return null;
            }
        }

        /// <summary>
        /// Only the start distance, end distance and density are blended here; the fog mode itself
        /// is left unchanged.
        /// </summary>
        private IEnumerator TweenFogMode(float seconds)
        {
            float startingStartFog = RenderSettings.fogStartDistance;
            float startingEndFog = RenderSettings.fogEndDistance;
            float startingDensity = RenderSettings.fogDensity;

            foreach (Percentage p in new CoroutineInterval(seconds.seconds()))
            {
                // Uses the same inverted Lerp as the colour tween, so each value starts from the
                // reading taken when the coroutine began.
                RenderSettings.fogStartDistance = Mathf.Lerp(startFog, startingStartFog, 1 - p.value);
                RenderSettings.fogEndDistance = Mathf.Lerp(endFog, startingEndFog, 1 - p.value);
                RenderSettings.fogDensity = Mathf.Lerp(fogDensity, startingDensity, 1 - p.value);

                yield return null;
            }
            // Writes the exact targets after the loop, so the end state does not depend on the
            // percentage reached in the last frame.
            RenderSettings.fogStartDistance = startFog;
            RenderSettings.fogEndDistance = endFog;
            RenderSettings.fogDensity = fogDensity;
        }
    }
}
