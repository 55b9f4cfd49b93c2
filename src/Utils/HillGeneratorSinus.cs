/*
 * Computes a hill curve by summing, per vars entry, sin(x*vars.x) times Perlin noise at (x,
 * vars.y) times vars.z. It adds 20 per unit of negative x, so x = -2 adds 40.
 */
using UnityEngine;
using static System.Math;

namespace Assets.Code.Utils {
  public class HillGeneratorSinus : HillGeneratorBase {
    public Vector3[] vars;

    public override double hillFunction(double x) {
      double sum = 0;
      for (int i = 0; i < vars.Length; i++) {
        sum += Sin(x * vars[i].x) * Mathf.PerlinNoise((float) x, vars[i].y) * vars[i].z;
      }
      if (x < 0) sum += -x * 20;
      return sum;
    }
  }
}
