/*
 * Keeps two path terrains on adjacent size-wide spans and leapfrogs them as the main camera moves.
 * terrain1 holds the earlier span and terrain2 the later one, and lastGenerated marks terrain2's
 * end.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  public class HillTerrain : MonoBehaviour {
    public HillGeneratorBase generator;
    public float size = 100f;
    public float spacing = 10f;

    public Ferr2DT_PathTerrain terrain1;
    public Ferr2DT_PathTerrain terrain2;

    private float lastGenerated;
    public void Start () {
      generateTerrain (terrain1, 0f);
      generateTerrain (terrain2, size);
      lastGenerated = size * 2;
    }

    void generateTerrain(Ferr2DT_PathTerrain terrain, float offset) {
      generator.generateSegment(terrain.Path.pathVerts, offset, offset + size, spacing);
      terrain.Build(false);
    }

    public void FixedUpdate () {
      var cam = Camera.main;
      if (cam == null) return;
      var pos = cam.transform.position.x;
      // With size 100, Start leaves spans 0–100 and 100–200 with lastGenerated 200. Camera x above
      // 150 rebuilds terrain1 at 200–300 and swaps. Going back below 300 - 166.7 rebuilds that
      // terrain at 0–100, and the gap between thresholds prevents flip-flopping.
      if (pos > lastGenerated - size / 2)  {
        generateTerrain(terrain1, lastGenerated);
        lastGenerated += size;
        swapTerrains();
      } else if (pos < lastGenerated - size * 1.6666666f) {
        lastGenerated -= size;
        generateTerrain(terrain2, lastGenerated - size * 2);
        swapTerrains();
      }
    }

    void swapTerrains() {
      var tmp = terrain1;
      terrain1 = terrain2;
      terrain2 = tmp;
    }
  }
}
