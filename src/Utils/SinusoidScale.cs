using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>
  /// Pulses localScale between from and to, one cycle every period seconds.
  /// </summary>
  public class SinusoidScale : MonoBehaviour {
    public Vector3 from = Vector3.one, to = Vector3.one * 1.1f;
    public float period = 1;

    void Update() {
      var t = (Mathf.Sin(Time.time * 2 * Mathf.PI / period) + 1) / 2;
      transform.localScale = Vector3.Lerp(from, to, t);
    }
  }
}
