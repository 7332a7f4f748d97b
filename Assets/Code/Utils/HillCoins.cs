/*
 * Spawns coins along the generator's scaled hill curve ahead of the main camera. Once the camera
 * comes within frameSize of the last coin, it skips interval and then places count coins, spacing
 * apart and coinOffset above the ground.
 */
using UnityEngine;

namespace Assets.Code.Utils {
public class HillCoins : MonoBehaviour
{
  private static float frameSize = 100;
    public HillGeneratorBase generator;
    public GameObject coinPrefab;
    public float interval = 100, spacing = 10, count = 10;
    public float coinOffset = 10;

    float lastGenerated = 0;

	public void Start () 
	{
	}

	public void FixedUpdate () 
	{
        Camera c = Camera.main;
        if (c == null) return;
    
        float cx = c.transform.position.x;
        // With lastGenerated 0, interval 100, spacing 10 and count 10, coins go at x = 110, 120 …
        // 200 and lastGenerated becomes 200. The next batch starts once the camera passes x = 100.
        if (cx > lastGenerated - frameSize)
	    {
	        float start = lastGenerated;
            start += interval;
	        for (var i = 0; i < count; i++)
	        {
	            start += spacing;
	            putCoin(new Vector2(start, (float) generator.hillFunctionScaled(start) + coinOffset));
	        }
	        lastGenerated = start;
	    }
    }

    private void putCoin(Vector2 pos) {
        GameObject coin = Instantiate(coinPrefab);
        coin.transform.position = pos;
    }
}
}
