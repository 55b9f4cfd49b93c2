/*
 * Applies an impulse and optional torque to the entering collider's body when its tag matches, at
 * most once per cooldown, and reports gotForce for layers 8 and 9.
 */
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Utils {
  public class ForceOnTriggerTag : MonoBehaviour {
    public string tag;
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;
    public Vector2 force = new Vector2(0, 10);
    public float torque = 0;

    void OnTriggerEnter2D(Collider2D collision) {
      if (Time.time - lastTrigger < cooldown) return;
      var layer = collision.gameObject.layer;
      if (collision.CompareTag(tag)) {
        if (layer == 9 || layer == 8) PlayScreen.instance.gotForce();

        lastTrigger = Time.time;
        // The cooldown restarts even when no body is attached.
        if (!collision.attachedRigidbody) return;
        collision.attachedRigidbody.AddForce(force, ForceMode2D.Impulse);
        if(torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }
  }
}
