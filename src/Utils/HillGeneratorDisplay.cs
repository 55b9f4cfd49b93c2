/*
 * In edit mode only, samples the assigned generator from 0 to size every frame and draws the
 * segment as debug lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils {
  [ExecuteInEditMode]
  public class HillGeneratorDisplay : MonoBehaviour {
    public float size = 100f;
    public float spacing = 10;
    public HillGeneratorBase generator;

    /// <summary>
    /// This list is reused each frame, and generateSegment clears it first.
    /// </summary>
    List<Vector2> list = new List<Vector2>();

    public void Update() {
      if (Application.isPlaying) return;
      if (generator == null) return;

      generator.generateSegment(list, 0, size, spacing);
      for (int i = 0; i < list.Count - 1; i++) {
        Debug.DrawLine(list[i], list[i + 1]);
      }
    }
  }
}
