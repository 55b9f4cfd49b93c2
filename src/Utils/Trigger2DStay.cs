using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>
  /// triggerActive tells whether a collider was inside during the last physics step.
  /// </summary>
  public class Trigger2DStay : MonoBehaviour {
    bool inside;
    public bool triggerActive { get; private set; }

    void FixedUpdate() {
      triggerActive = inside;
      inside = false;
    }

    void OnTriggerEnter2D(Collider2D collider) { inside = true; }
    void OnTriggerStay2D(Collider2D collider) { inside = true; }
  }
}
