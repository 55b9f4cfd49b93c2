/*
 * Sends one analytics event with the configured action and label when an object on layer 8 or 9
 * enters the trigger.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  public class AnalyticsOnTrigger : MonoBehaviour {
    /// <summary>
    /// Starting at float.MinValue lets the first entry pass the cooldown check.
    /// </summary>
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;
    public string action;
    public string label;

    void OnTriggerEnter2D(Collider2D collision) {
      if (Time.time - lastTrigger < cooldown) return;
      if (collision.gameObject.layer == 9 || collision.gameObject.layer == 8) {
        lastTrigger = Time.time;
        com.tinylabproductions.TLPGame.TLPGame.instance.analytics.Event("Custom trigger", action, label);
      }
    }
  }
}
