/*
 * Builds a self-contained hill shape. In edit mode, Update rebuilds the attached path terrain from
 * samples of hillFunction. In play mode, Start scatters coin groups along the same curve. Both
 * scale x by scale.x and height by scale.y.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils {
  [ExecuteInEditMode]
  public class HillGenerator : MonoBehaviour {
    public Vector2 scale = Vector2.one;
    public float size = 1f;
    public float steps = 10f;
    public Vector3[] vars;

    public GameObject coinPrefab;
    public float coinOffset;
    public float coinSpacing;
    public float coinInterval;
    public int coinCount;

    public void Update() {
      if(!Application.isPlaying) {
        var terrain = GetComponent<Ferr2DT_PathTerrain>();
        var path = terrain.Path;
        List<Vector2> list = new List<Vector2>();
        for (int i = 0; i < steps; i++) {
          // Samples x from 0 up to size*(steps-1)/steps, so the last point falls one step short of
          // size.
          var x = size / steps * i;
          list.Add(new Vector2(x * scale.x, ((float)hillFunction(x) * scale.y)));
        }
        path.pathVerts = list;
        terrain.Build (false);
      }
    }

    public void Start () {
      if (!Application.isPlaying) return;

      var x = 0f;
      // With size 10, scale.x 10, interval 30, spacing 10 and count 3, coins go at 30, 40, 50,
      // then 90, 100, 110. A group that starts inside the length may end beyond it.
      while (x < size * scale.x) {
        x += coinInterval;
        for (int j = 0; j < coinCount; j++) {
          putCoin(new Vector2(x, ((float)hillFunction(x / scale.x) * scale.y) + coinOffset));
          x += coinSpacing;
        }
      }
    }

    void putCoin(Vector2 pos) {
      var coin = Instantiate(coinPrefab);
      coin.transform.position = pos;
    }

    public double hillFunction(double x) {
      double sum = 0;
      for (int i = 0; i < vars.Length; i++) {
        sum += System.Math.Sin(x * vars[i].x) * Mathf.PerlinNoise((float)x, vars[i].y) * vars[i].z;
      }
      return sum;
    }
  }
}
