/*
 * Serves as the base for hill curves: subclasses override hillFunction, and generateSegment
 * samples it into a point list with scale applied.
 */
using System;
using System.Collections.Generic;
using com.tinylabproductions.TLPLib.Logger;
using UnityEngine;

namespace Assets.Code.Utils {
  public class HillGeneratorBase : MonoBehaviour {
    private static int MAX_STEPS = 100000;
    public Vector2 scale;

    public virtual void generateSegment(
      List<Vector2> points, double startX, double endX, double spacing
    ) {
      points.Clear();
      var distance = endX - startX;
      // The step count truncates: distance 100 with spacing 30 gives 3 steps, so points land 33.3
      // apart.
      var steps = Math.Max(1, (int) (distance / spacing));
      if (steps > MAX_STEPS) {
        Log.info("generateSegment: too many steps " + steps);
        steps = MAX_STEPS;
      }

      // Adds one point before startX and one after endX, giving steps + 3 points; for example, 0
      // to 100 at spacing 10 yields x from -10 to 110.
      for (var i = -1; i <= steps + 1; i++) {
        var x = startX + distance / steps * i;
        points.Add(new Vector2((float) x, (float) hillFunction(x / scale.x) * scale.y));
      }
    }

    public double hillFunctionScaled(double x) {
      return hillFunction(x / scale.x) * scale.y;
    }

    public virtual double hillFunction(double x) {
      return 0;
    }
  }
}
