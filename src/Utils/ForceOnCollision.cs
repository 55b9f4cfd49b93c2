/*
 * Applies an impulse force, plus a torque when non-zero, to a colliding body at most once per
 * cooldown. A hit on layer 8 is redirected to its nearest ancestor on layer 9 and pushes that
 * ancestor's body instead. With onlyCar set, only layer-9 or redirected hits act, and those also
 * report gotForce to the play screen.
 */
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Utils {
  class ForceOnCollision : MonoBehaviour {
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;
    public bool onlyCar = true;

    public Vector2 force = new Vector2(0, 10);
    public float torque = 0;

    void OnCollisionEnter2D(Collision2D collision) {
      if (Time.time - lastTrigger < cooldown) return;

      if (!collision.rigidbody) return;
      var body = collision.rigidbody;

      var go = collision.gameObject;
      var isTrigger = go.layer == 9;
      var isCar = go.layer == 8;
      if (isCar) {
        if (!findCarBody(ref go)) return;
        body = go.GetComponent<Rigidbody2D>();
        isTrigger = true;
      }

      if (!body) return;
      // The non-short-circuit | evaluates both sides but yields the same result as ||.
      if (!onlyCar | isTrigger) {
        if (isTrigger) PlayScreen.instance.gotForce();

        lastTrigger = Time.time;
        body.AddForce(force, ForceMode2D.Impulse);
        if (torque != 0) body.AddTorque(torque, ForceMode2D.Impulse);
      }
    }

    static bool findCarBody(ref GameObject go) {
      // Walks up from the hit object through its parents, itself included, and returns false when
      // none is on layer 9.
      for (var g = go; g != null; g = g.transform.parent != null ? g.transform.parent.gameObject : null) {
        if (g.layer == 9) { // car body
          go = g;
          return true;
        }
      }
      return false;
    }
  }

}
