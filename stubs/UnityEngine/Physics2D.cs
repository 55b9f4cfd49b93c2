// Stand-in for the Unity engine's 2D physics: a plain replacement (axis-aligned boxes, edges) so the game's scripts run here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum ForceMode2D { Force, Impulse }
  public enum CollisionDetectionMode2D { Discrete, Continuous }
  public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
  public struct JointMotor2D { public float motorSpeed, maxMotorTorque; }

  /// <summary>
  /// Joints only hold their settings here; unlike Unity, simulate applies no joint constraint or
  /// motor.
  /// </summary>
  public class Joint2D : Behaviour {
    public Rigidbody2D connectedBody;
    public JointMotor2D motor;
    public bool useMotor;
    public float jointSpeed, jointTranslation;
  }
  public class WheelJoint2D : Joint2D { }
  public class HingeJoint2D : Joint2D { }
  public class SliderJoint2D : Joint2D { }

  public class Collision2D {
    public GameObject gameObject;
    public Collider2D collider;
    public Rigidbody2D rigidbody;
    public Vector2 relativeVelocity;
  }

  public class Rigidbody2D : Component {
    public Vector2 velocity, centerOfMass;
    public float angularVelocity, mass = 1, gravityScale = 1;
    public bool isKinematic;
    public CollisionDetectionMode2D collisionDetectionMode;
    public RigidbodyInterpolation2D interpolation;
    [NonSerialized] internal Vector2 force, synced;
    [NonSerialized] internal float torque;

    public float rotation { get => transform.eulerAngles.z; set => MoveRotation(value); }
    public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0, 0, angle);

    // A part's forces move the whole body it belongs to.
    Rigidbody2D root => Physics2D.top(transform);
    /// <summary>
    /// Unlike Unity, where nested Rigidbody2D parts move on their own, the force goes to the
    /// outermost body up the hierarchy.
    /// </summary>
    public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) {
      var r = root;
      if (mode == ForceMode2D.Impulse) r.velocity += f / r.mass; else r.force += f;
    }
    public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force) {
      var r = root;
      // Torque is divided by mass here, where Unity divides by rotational inertia.
      if (mode == ForceMode2D.Impulse) r.angularVelocity += t / r.mass * Mathf.Rad2Deg; else r.torque += t;
    }
    public void AddForceAtPosition(Vector2 f, Vector2 at, ForceMode2D mode = ForceMode2D.Force) {
      AddForce(f, mode);
      var c = root.transform.TransformPoint(root.centerOfMass);
      AddTorque((at.x - c.x) * f.y - (at.y - c.y) * f.x, mode);
    }
  }

  public class Collider2D : Behaviour {
    public bool isTrigger;
    public Vector2 offset;
    public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    [NonSerialized] internal Vector2 min, max;
    [NonSerialized] internal Rigidbody2D mover;
    internal virtual void place() { }
    internal Vector2 world(Vector2 p) {
      var o = transform.position; var s = transform.lossyScale;
      return new Vector2(o.x + (p.x + offset.x) * s.x, o.y + (p.y + offset.y) * s.y);
    }
  }

  public class BoxCollider2D : Collider2D {
    public Vector2 size = Vector2.one;
    internal override void place() {
      // The box ignores rotation and stays axis-aligned in world space, unlike Unity's rotated
      // boxes.
      Vector2 a = world(size * -0.5f), b = world(size * 0.5f);
      min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
      max = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
    }
  }

  public class EdgeCollider2D : Collider2D {
    public Vector2[] points = new Vector2[0];
    [NonSerialized] Vector2[] pts;
    internal override void place() => pts = points.Select(world).ToArray();
    // Lowest and highest point of the line over x0..x1.
    internal bool span(float x0, float x1, out float lo, out float hi) {
      lo = float.MaxValue; hi = float.MinValue;
      for (int i = 1; i < pts.Length; i++) {
        Vector2 p = pts[i - 1], q = pts[i];
        if (p.x > q.x) (p, q) = (q, p);
        float l = Mathf.Max(x0, p.x), r = Mathf.Min(x1, q.x), d = q.x - p.x;
        if (l > r) continue;
        float ya = d == 0 ? p.y : p.y + (q.y - p.y) * (l - p.x) / d, yb = d == 0 ? q.y : p.y + (q.y - p.y) * (r - p.x) / d;
        lo = Mathf.Min(lo, Mathf.Min(ya, yb)); hi = Mathf.Max(hi, Mathf.Max(ya, yb));
      }
      return hi >= lo;
    }
  }

  public static class Physics2D {
    public static Vector2 gravity = new Vector2(0, -9.81f);
    static HashSet<(Collider2D, Collider2D)> touching = new(), overlapping = new();

    internal static Rigidbody2D top(Transform t) {
      Rigidbody2D r = null;
      for (; t != null; t = t.parent) { var b = t.GetComponent<Rigidbody2D>(); if (b != null) r = b; }
      return r;
    }

    static bool ground(Collider2D s, Collider2D b, out float y) {
      if (s is EdgeCollider2D e) return e.span(b.min.x, b.max.x, out _, out y);
      y = s.max.y;
      return s is BoxCollider2D && s.min.x < b.max.x && b.min.x < s.max.x;
    }

    static bool overlap(Collider2D a, Collider2D b) {
      if (a is EdgeCollider2D) (a, b) = (b, a);
      if (b is EdgeCollider2D e)
        return a is BoxCollider2D && e.span(a.min.x, a.max.x, out var lo, out var hi) && lo <= a.max.y && hi >= a.min.y;
      return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
    }

    // A message goes to the collider's object and to its body's object.
    static void tell(List<(GameObject, string, object)> msgs, string name, Collider2D to, object arg) {
      if (!to) return;
      msgs.Add((to.gameObject, name, arg));
      var rb = to.attachedRigidbody;
      if (rb != null && rb.gameObject != to.gameObject) msgs.Add((rb.gameObject, name, arg));
    }

    internal static void simulate(float dt) {
      var bodies = Object.FindObjectsOfType<Rigidbody2D>();
      foreach (var b in bodies) {
        var r = top(b.transform);
        if (r != b && !r.isKinematic && b.velocity != b.synced) r.velocity = b.velocity;
      }
      foreach (var b in bodies) {
        if (b.isKinematic || top(b.transform) != b) continue;
        b.velocity += (b.force / b.mass + gravity * b.gravityScale) * dt;
        b.angularVelocity += b.torque / b.mass * Mathf.Rad2Deg * dt;
        var p = b.transform.position; p.x += b.velocity.x * dt; p.y += b.velocity.y * dt;
        b.transform.position = p;
        b.rotation += b.angularVelocity * dt;
      }
      foreach (var b in bodies) { b.force = Vector2.zero; b.torque = 0; }

      var cols = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
      foreach (var c in cols) {
        var r = top(c.transform);
        c.mover = r != null && !r.isKinematic ? r : null;
        c.place();
      }
      var msgs = new List<(GameObject, string, object)>();
      var was = touching; touching = new();
      var push = new Dictionary<Rigidbody2D, float>();
      foreach (var b in cols) {
        // Unlike Unity's full contact solving, only solid boxes on a moving body are checked, and
        // only against non-moving colliders; a box is lifted out when the ground top lies between
        // its bottom and its centre, and bodies never collide with each other.
        if (!(b is BoxCollider2D) || b.isTrigger || b.mover == null) continue;
        foreach (var s in cols) {
          if (s.isTrigger || s.mover != null || !ground(s, b, out var y)) continue;
          var d = y - b.min.y;
          if (d < 0 || d >= (b.max.y - b.min.y) / 2) continue;
          var r = b.mover;
          push[r] = Mathf.Max(d, push.TryGetValue(r, out var e) ? e : 0);
          touching.Add((b, s));
          var name = was.Contains((b, s)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
          tell(msgs, name, b, new Collision2D { gameObject = s.gameObject, collider = s, rigidbody = s.attachedRigidbody, relativeVelocity = -r.velocity });
          tell(msgs, name, s, new Collision2D { gameObject = b.gameObject, collider = b, rigidbody = b.attachedRigidbody, relativeVelocity = r.velocity });
        }
      }
      foreach (var (r, d) in push) {
        var p = r.transform.position; p.y += d; r.transform.position = p;
        if (r.velocity.y < 0) r.velocity = new Vector2(r.velocity.x, 0);
      }
      foreach (var b in bodies) {
        var r = top(b.transform);
        if (r != b && !r.isKinematic) b.velocity = b.synced = r.velocity;
      }

      foreach (var c in cols) c.place();
      var wasIn = overlapping; overlapping = new();
      for (int i = 0; i < cols.Count; i++)
        for (int j = i + 1; j < cols.Count; j++) {
          Collider2D a = cols[i], b = cols[j];
          if (!(a.isTrigger || b.isTrigger) || a.mover == b.mover || !overlap(a, b)) continue;
          overlapping.Add((a, b));
          var name = wasIn.Remove((a, b)) | wasIn.Remove((b, a)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
          tell(msgs, name, a, b); tell(msgs, name, b, a);
        }
      foreach (var (a, b) in wasIn) { tell(msgs, "OnTriggerExit2D", a, b); tell(msgs, "OnTriggerExit2D", b, a); }
      foreach (var (go, name, arg) in msgs) if (go) go.sendMessage(name, arg);
    }
  }
}
