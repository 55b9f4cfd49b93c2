/*
 * Spawns batches of coin prefabs on the generator's scaled hill curve ahead of the main camera. At
 * most one batch is placed per physics step, while the camera is within frameSize of the last
 * batch's end.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  public class HillCoins : MonoBehaviour {
    public HillGeneratorBase generator;
    public GameObject coinPrefab;
    public float interval = 100f;
    public float spacing = 10f;
    public float count = 10f;
    public float coinOffset = 10f;

    private float lastGenerated = 0f;

    static float frameSize = 100f;

    public void Start () {}
    public void FixedUpdate () {
      var cam = Camera.main;
      if (cam == null) return;
      var pos = cam.transform.position.x;
      if (pos > lastGenerated - frameSize) {
        var generating = lastGenerated;
        generating += interval;

        // With lastGenerated 0, interval 100, spacing 10 and count 10, coins go at x 110 to 200
        // and lastGenerated becomes 200; a fractional count rounds up.
        for (int i = 0; i < count; i++) {
          generating += spacing;
          putCoin(new Vector2(generating, (float) generator.hillFunctionScaled(generating) + coinOffset));
        }

        lastGenerated = generating;
      }
    }

    void putCoin(Vector2 pos) {
      var coin = Instantiate(coinPrefab);
      coin.transform.position = pos;
    }
  }
}
