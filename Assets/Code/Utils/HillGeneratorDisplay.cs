/*
 * In the editor outside play mode, each Update resamples the generator's curve from 0 to size and
 * draws it as debug lines, so a curve can be previewed without playing.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;

namespace Assets.Code.Utils {
[ExecuteInEditMode]
public class HillGeneratorDisplay : MonoBehaviour
{
    public HillGeneratorBase generator;
    public float size = 100, spacing = 10;
    private List<Vector2> list = new List<Vector2>();

    // Update is called once per frame
    public void Update()
    {
        if (Application.isPlaying) return;
        if (generator == null) return;
				generator.generateSegment(list, 0, size, spacing);
				// Joins each pair of neighbouring samples, including the extra point before 0 and
				// the one after size added by generateSegment.
				for (int i = 0; i < list.Count - 1; i++)
				{
					Debug.DrawLine(list[i], list[i + 1]);
				}    
    }
}
}
