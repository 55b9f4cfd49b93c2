/*
 * On a trigger entry, at most once per cooldown, pushes the entering collider's attached body with
 * an impulse and optional torque. With onlyCarBody set, only layer 9 qualifies, and layers 8 and 9
 * report gotForce.
 */
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Utils {
  class ForceOnTrigger : MonoBehaviour {
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;
    public bool onlyCarBody = true;

    public Vector2 force = new Vector2(0, 10);
    public float torque = 0;

    void OnTriggerEnter2D(Collider2D collision) {
      if (Time.time - lastTrigger < cooldown) return;

      var isCarBody = collision.gameObject.layer == 9;
      if (!onlyCarBody | isCarBody) {
        if (isCarBody || collision.gameObject.layer == 8) PlayScreen.instance.gotForce();

        lastTrigger = Time.time;
        // The cooldown restarts and gotForce is sent even when there is no body to push.
        if (!collision.attachedRigidbody) return;
        collision.attachedRigidbody.AddForce(force, ForceMode2D.Impulse);
        if(torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }
  }

}
