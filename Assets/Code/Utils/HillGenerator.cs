/*
 * Defines its own hill curve, separate from HillGeneratorBase. In the editor outside play mode,
 * every Update resamples the curve into the attached Ferr2D terrain path and rebuilds it. In play
 * mode, Start places coin groups along the same curve. Each vars entry adds sin(x·vx) × Perlin(x,
 * vy) × vz.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.Utils {
[ExecuteInEditMode]
public class HillGenerator : MonoBehaviour
{
  public Vector3[] vars;
  public Vector2 scale = Vector2.one;
  public float size = 1;
  public float steps = 10;
  public GameObject coinPrefab;
  public float coinOffset, coinSpacing, coinInterval;
  public int coinCount;

	// Update is called once per frame
	public void Update () 
	{
      
      if (!Application.isPlaying)
      {
        Ferr2DT_PathTerrain path = GetComponent<Ferr2DT_PathTerrain>();

        Ferr2D_Path p = path.Path;
      
        List<Vector2> verts = new List<Vector2>();
        for (int i = 0; i < steps; i++) 
        {
          // Samples run from 0 up to, but not including, size. For example, size 1 with 10 steps
          // gives x = 0, 0.1 … 0.9, each stretched by scale.
          float cx = size / steps * i;
          verts.Add(new Vector2(cx * scale.x, (float)hillFunction(cx) * scale.y));
        }
        p.pathVerts = verts;
      
        path.Build(false);
      }
	}

    public void Start()
    {
        // If one group advances x by zero or less, the loop below could never reach the end, so
        // placement is skipped.
        if (!Application.isPlaying || coinInterval + coinSpacing * coinCount <= 0) return;
        float current = 0;
        while (current < size * scale.x)
        {
            current += coinInterval;
            for (var i = 0; i < coinCount; i++)
            {
                // The curve is evaluated at the unscaled x (current / scale.x) and the height is
                // multiplied by scale.y, matching the editor-built terrain.
                putCoin(new Vector2(current, (float)hillFunction(current / scale.x) * scale.y + coinOffset));
                current += coinSpacing;
            }
        }
    }

    private void putCoin(Vector2 pos) {
        GameObject coin = Instantiate(coinPrefab);
        coin.transform.position = pos;
    }

    public double hillFunction(double x) 
	{
		double y = 0;
		for (int i = 0; i < vars.Length; i++)
        {
            y += System.Math.Sin(x*vars[i].x)*Mathf.PerlinNoise((float)x, vars[i].y)*vars[i].z;
        }
		return y;
	}
}
}
