/*
 * Shared base for the 2D vehicles. init sets the body's centre of mass, attaches a TriggerEnter2D
 * to each non-kinematic child rigidbody, merges their trigger events into one stream and filters
 * it into the coin and finish observables. Subclasses put their driving logic in
 * updatePhysicsInner, which callers reach through updatePhysics so that the controlsActive flag
 * can cancel acceleration. Subclass init overrides do their own setup and then call base.init,
 * which ends by running one accelerating and one idle physics step.
 */
using System.Linq;
using UnityEngine;
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code {
  public class BaseCar : MonoBehaviour {
    public Rigidbody2D body, leftWheel, rightWheel;
    public GameObject customGameUIPrefab;

    /// <summary>
    /// init reads localPosition from this reference, so it must be assigned before init runs.
    /// </summary>
    [SerializeField] private Transform centerOfMass = null;

    public CarSprites carSprites { get; private set; }

    /// <summary>
    /// Null until init runs; both are filtered views of the same merged trigger stream.
    /// </summary>
    public IObservable<Collider2D> finishTrigger, coinTrigger;

    bool controlsActive = true;

    public bool lost { get; protected set; }

    /// <summary>
    /// Only acceleration is gated by controlsActive, while goBack and tilt pass through unchanged;
    /// after setControlsActive(false), accelerate true reaches updatePhysicsInner as false.
    /// </summary>
    public void updatePhysics(bool accelerate, bool goBack = false, float tilt = 0) {
      updatePhysicsInner(accelerate && controlsActive, goBack, tilt);
    }

    public virtual void updatePhysicsInner(bool accelerate, bool goBack, float tilt) {
    }

    public virtual void init(bool realPlayer = false) {
      body.centerOfMass = centerOfMass.localPosition;

      var rigidbodies =
        gameObject.GetComponentsInChildren<Rigidbody2D>()
        .Where(rb => !rb.isKinematic);
      // ToArray forces the AddComponent calls to happen here, once per rigidbody.
      var triggerEnters = rigidbodies.Select(
        b => b.gameObject.AddComponent<TriggerEnter2D>().triggerEnter
      ).ToArray();
      // joinObs reads observables[0], so at least one non-kinematic rigidbody is needed here.
      var triggerObs = joinObs(triggerEnters);
      // Triggers from inactive coin objects are dropped.
      coinTrigger = triggerObs.filter(c => c.gameObject.activeSelf && c.CompareTag("coin"));
      finishTrigger = triggerObs.filter(c => c.CompareTag("finish"));

      foreach (var rb in rigidbodies) {
        // Makes trigger work when car hits the ground with its side.
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
      }

      if (carSprites && carSprites.particles) {
        var particles = carSprites.particles;
        particles.enableEmission = false;
        particles.gameObject.SetActive(false);
        /// Coroutine needed, because even if there are no particles present and the object is
        /// deactivated / activated, we still receive an exception.
        ASync.NextFrame(this, () => {
          particles.gameObject.SetActive(true);
          particles.enableEmission = true;
          particles.Play();
        });
      }

      // One accelerating step, then a non-accelerating one, so subclass state starts out in the
      // released position.
      updatePhysics(true);
      updatePhysics(false);
    }

    /// <summary>
    /// Folds the streams left to right with join: for [a, b, c] the result is a.join(b).join(c).
    /// </summary>
    public static IObservable<A> joinObs<A>(params IObservable<A>[] observables)
    => observables.Skip(1).Aggregate(observables[0], (a, enter) => a.join(enter));

    public void addSprites(CarSprites carSpritesPrefab) {
      carSprites = Instantiate(carSpritesPrefab);
      carSprites.init(this);
    }

    public void setControlsActive(bool active) {
      controlsActive = active;
    }

    public virtual void initCustomUI(GameObject customUI) {
      
    }
  }
}
