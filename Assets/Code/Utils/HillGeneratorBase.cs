/*
 * Base class for hill curves. generateSegment refills a point list by sampling the curve between
 * two x values. hillFunctionScaled gives the scaled height at one x. Subclasses override
 * hillFunction, which takes unscaled x and returns a flat 0 here.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Assets.Code.Utils
{
    public class HillGeneratorBase : MonoBehaviour
    {
        private static int MAX_STEPS = 100000;
        public Vector2 scale;

        public virtual void generateSegment(List<Vector2> points, double startX, double endX, double spacing)
        {
            points.Clear();
          var range = endX - startX;
            var steps = (int) (range / spacing);
            // Caps very long segments at MAX_STEPS and logs the step count it would have used.
            if (steps > MAX_STEPS)
            {
              Log.info("generateSegment: too many steps " + steps);
              steps = MAX_STEPS;
            }
            // Adds one extra sample before startX and one after endX, steps + 3 points in all. For
            // example, 0 to 100 with spacing 10 gives x = -10, 0 … 110 (13 points), and a range of
            // 105 gives a step of 10.5.
            for (var i = -1; i <= steps + 1; i++)
            {
                var x = startX + range / steps * i;
                points.Add(new Vector2((float)x, (float)hillFunction(x / scale.x) * scale.y));
            }
        }

        public double hillFunctionScaled(double x)
        {
            return hillFunction(x / scale.x) * scale.y;
        }

        public virtual double hillFunction(double x)
        {
            return 0;
        }
    }
}
