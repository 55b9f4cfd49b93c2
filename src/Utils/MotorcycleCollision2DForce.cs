/*
 * On the first contact of each 2D collision, pushes the length of the two bodies' relative
 * velocity; for example, a relative velocity of (3, 4) gives 5. Continuing contact pushes nothing.
 */
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>
  /// Pushes the relative speed of each collision.
  /// </summary>
  public class MotorcycleCollision2DForce : MonoBehaviour {
    readonly Subject<float> _collisionForce = new Subject<float>();
    public IObservable<float> collisionForce => _collisionForce;

    void OnCollisionEnter2D(Collision2D collision) {
      _collisionForce.push(collision.relativeVelocity.magnitude);
    }
  }
}
