/*
 * Sets the attached body's velocity outright on trigger entry, at most once per cooldown, instead
 * of adding an impulse. With onlyCarBody set, only layer 9 qualifies, and layers 8 and 9 report
 * gotForce.
 */
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Utils {
  class VelocityOnTrigger : MonoBehaviour {
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;
    public bool onlyCarBody = true;

    public Vector2 velocity = new Vector2(0, 10);

    void OnTriggerEnter2D(Collider2D collision) {
      if (Time.time - lastTrigger < cooldown) return;

      var isCarBody = collision.gameObject.layer == 9;
      if (!onlyCarBody | isCarBody) {
        if (isCarBody || collision.gameObject.layer == 8) PlayScreen.instance.gotForce();

        lastTrigger = Time.time;
        if (!collision.attachedRigidbody) return;
        collision.attachedRigidbody.velocity = velocity;
      }
    }
  }
}
