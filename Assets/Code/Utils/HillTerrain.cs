/*
 * Keeps two terrain pieces of width size leapfrogging around the main camera. terrain1 always
 * holds the rear segment and terrain2 the front one, with lastGenerated at the front end. After
 * Start the pieces cover [0, size] and [size, 2·size], and lastGenerated is 2·size.
 */
using UnityEngine;

namespace Assets.Code.Utils {
    public class HillTerrain : MonoBehaviour
    {
        public HillGeneratorBase generator;
        public float size = 100, spacing = 10;
        public Ferr2DT_PathTerrain terrain1, terrain2;

        float lastGenerated;

        // Use this for initialization
        public void Start()
        {
            generateTerrain(terrain1, 0);
            generateTerrain(terrain2, size);
            lastGenerated = size * 2;
        }

        private void generateTerrain(Ferr2DT_PathTerrain terrain, float offset)
        {
            // generateSegment clears and refills the terrain's own path vertex list, so Build must
            // follow for the new shape to appear.
            generator.generateSegment(terrain.Path.pathVerts, offset, offset + size, spacing);
            terrain.Build(false);
        }

        public void FixedUpdate()
        {
            Camera c = Camera.main;
            if (c == null) return;

            float cx = c.transform.position.x;
            // Forward: with lastGenerated 2·size, crossing 1.5·size moves the rear piece to
            // [2·size, 3·size] and swaps it to the front. Backward: crossing below size/3 moves
            // the front piece to [-size, 0] and swaps it to the rear. The gap between these
            // thresholds keeps a fresh move from undoing itself straight away.
            if (cx > lastGenerated - size / 2)
            {
                generateTerrain(terrain1, lastGenerated);
                lastGenerated += size;
                swapTerrans();
            }
            else if (cx < lastGenerated - size * (5f / 3))
            {
                lastGenerated -= size;
                generateTerrain(terrain2, lastGenerated - size * 2);
                swapTerrans();
            }
        }

        /// <summary>
        /// Swaps the references so terrain1 is again the rear piece after one has been moved.
        /// </summary>
        private void swapTerrans()
        {
            Ferr2DT_PathTerrain t = terrain1;
            terrain1 = terrain2;
            terrain2 = t;
        }
    }
}
