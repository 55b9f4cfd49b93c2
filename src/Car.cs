/*
 * Wheeled car driven by joint motors. init collects the motorised wheel, hinge and slider joints
 * and the wheel rigidbodies, and subscribes to wheel collisions to keep contact timestamps. Each
 * updatePhysicsInner step builds a speed modifier from the max-speed cap, smooth speedup and
 * left-wheel contact, and writes it into every wheel and hinge motor. It then adds a rightward
 * push and optional torque, and marks the car lost once it has stayed flipped and idle too long.
 * Subclasses read lastWheelCollision, and the motorcycle setup also drives mud particles and
 * forwards collision forces.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Code.Utils;
using Logger = com.tinylabproductions.TLPLib.Logger.Log;
using com.tinylabproductions.TLPLib.Reactive;
using Assets.Code.Firefighters;
using UnityEngine.Events;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Extensions;

namespace Assets.Code {
  class Car : BaseCar {
    [SerializeField] float wheelSpeed = 1500f;
    [SerializeField] float wheelForce = 50;
    [SerializeField] float forceRight = 100f;
    [SerializeField] float rotationForce = 0f;
    [SerializeField] float maxSpeed = 20f;
    [SerializeField] bool smoothMaxSpeed = false;
    [SerializeField] float smoothMaxSpeedWindow = 5f;

    /// <see cref="MotorcycleCollision2DForce"/>
    [NonSerialized]
    public Subject<float> collisionForcesWithTerrain = new Subject<float>();

    [SerializeField] float cantMoveDelaySeconds = 4f;
    [SerializeField] float movingVelocityThreshold = 3;

    [SerializeField] bool isMotorcycle = false;

    [SerializeField] bool smoothSpeedup = false;
    [SerializeField] float smoothSpeedupThreshold = 0;
    [SerializeField] float smoothSpeedupRatio = 0.1f;

    [SerializeField] bool disableMotorOnHighSpeed = false;

    [SerializeField] bool lowerSpeedWhenFrontWheelNotTouching = false;
    [SerializeField] float lowerSpeedDelay = 0.1f;
    [SerializeField] float lowerSpeedAngularVelocityThreshold = 20f;
    [SerializeField] float lowerSpeedRatio = 0.5f;

    [SerializeField, Header("Stop when button is released")] bool brakeWhenReleased = false;
    [SerializeField] float brakeWheelForce = 50;

    /// <summary>
    /// Filled by init; updatePhysicsInner iterates these, so init must run first.
    /// </summary>
    WheelJoint2D[] wheelJoints;
    HingeJoint2D[] hingeJoints;
    SliderJoint2D[] sliders;
    Rigidbody2D[] wheels;
    HingeJoint2D leftWheelJoint;
    /// <summary>
    /// The accelerate value from the previous step. Motors are rewritten only when it changes,
    /// unless one of the modes that vary every step is on.
    /// </summary>
    bool lastState = false;

    [NonSerialized]
    public float lastWheelCollision;

    float lastWheelLeftCollision = 0;

    bool flippedOver = false;

    float lastMoveTime = 0;
    bool doMud = false;

    ParticleSystem mudParticles;

    public override void updatePhysicsInner(bool accelerate, bool goBack, float tilt) {
      var speed = body.velocity.magnitude;
      var forwardVelocity = calcForwardVelocity();
      var angularVelocity = body.angularVelocity;

      // Braking is decided from the raw input before the speed cap can clear accelerate, so
      // reaching maxSpeed does not trigger the brake.
      var doBraking = !accelerate && brakeWhenReleased;

      if (body.velocity.x > 0 && speed > maxSpeed) accelerate = false;

      var speedModifier = 1f;
      var angularSpeedModifier = 1f;

      if (accelerate && smoothMaxSpeed) {
        var minSpeedToModifySpeed = maxSpeed - smoothMaxSpeedWindow;
        if (speed > minSpeedToModifySpeed) {
          speedModifier = Mathf.Lerp(1f, 0f, (speed - minSpeedToModifySpeed) / smoothMaxSpeedWindow);
        }
      }
      if (accelerate && smoothSpeedup) {
        if (forwardVelocity < smoothSpeedupThreshold) {
          // Below the threshold the modifier ramps from smoothSpeedupRatio up to 1: with threshold
          // 10 and ratio 0.1, a forward speed of 5 gives 0.55, and the smaller of this and the
          // max-speed modifier wins.
          speedModifier = Math.Min(speedModifier, Mathf.Lerp(
            smoothSpeedupRatio, 1f, forwardVelocity / smoothSpeedupThreshold
          ));
        }
      }
      if (lowerSpeedWhenFrontWheelNotTouching) {
        // Once the left wheel has had no contact for longer than lowerSpeedDelay while the body
        // spins faster than the threshold in the positive direction, wheel speed is scaled by
        // lowerSpeedRatio.
        if (Time.time - lastWheelLeftCollision > lowerSpeedDelay && angularVelocity > lowerSpeedAngularVelocityThreshold) {
          angularSpeedModifier = Math.Min(angularSpeedModifier, lowerSpeedRatio);
        }
      }

      // Wheel joints get a negative speed, and hinge joints get the opposite sign below.
      var wSpeed = accelerate ? -wheelSpeed * speedModifier * angularSpeedModifier : 0f;
      var wForce = wheelForce;
      var tryMoveMotorcycle = accelerate;
      // Braking holds the motor at zero speed with brakeWheelForce torque and keeps the motor on
      // even though accelerate is false.
      if (doBraking) {
        wSpeed = 0;
        wForce = brakeWheelForce;
        tryMoveMotorcycle = true;
      }
      // These modes change the motor every step, so they bypass the change-only check.
      if (lastState != accelerate || smoothMaxSpeed || smoothSpeedup || disableMotorOnHighSpeed || brakeWhenReleased) {
        foreach (var wj in wheelJoints) {
          var motor = wj.motor;
          motor.motorSpeed = wSpeed;
          motor.maxMotorTorque = wForce;
          wj.motor = motor;
          var move = tryMoveMotorcycle;
          // With wSpeed negative, jointSpeed < wSpeed means the wheel already spins faster forward
          // than the target, so the motor is switched off and the wheel coasts; the hinge check
          // below mirrors this with flipped signs.
          if (!doBraking && disableMotorOnHighSpeed && wj.jointSpeed < wSpeed) {
            move = false;
          }
          wj.useMotor = move;
        }

        for (int i = 0; i < hingeJoints.Length; i++) {
          var wj = hingeJoints[i];
          var motor = wj.motor;
          motor.motorSpeed = -wSpeed;
          motor.maxMotorTorque = wForce;
          wj.motor = motor;
          var move = tryMoveMotorcycle;
          if (!doBraking && disableMotorOnHighSpeed && wj.jointSpeed > -wSpeed) {
            move = false;
          }
          wj.useMotor = move;
        }
      }

      for (int i = 0; i < sliders.Length; i++) {
        var wj = sliders[i];
        var motor = wj.motor;
        motor.maxMotorTorque = 100;
        motor.motorSpeed = wj.jointTranslation * 100;
        wj.motor = motor;
        wj.useMotor = false;
      }

      float z = body.transform.eulerAngles.z;
      if (!isMotorcycle) {
        flippedOver = !(z < 90 || z > 270);
      } else {
        // Motorcycles tolerate a wider range before counting as flipped: only z from 100 to 240
        // counts.
        flippedOver = !(z < 100 || z > 240);
      }

      if (accelerate) {
        if (!flippedOver) {
          body.AddForce(new Vector2(forceRight * speedModifier, 0));
          // Torque is added only while the body is not already spinning in the torque's direction;
          // zero angular velocity counts as a different sign.
          if (!Mathf.Approximately(rotationForce, 0) && Math.Sign(rotationForce) != Math.Sign(angularVelocity)) {
            body.AddTorque(rotationForce);
          }
        }
      }
      if (body.velocity.magnitude >= movingVelocityThreshold) {
        lastMoveTime = Time.time;
      }
      // The car is lost when it is flipped and both the last wheel contact and the last fast
      // movement are older than the delay: with delay 4, contact at 10s and movement at 12s, it is
      // lost after 16s.
      if (flippedOver && Time.time - Math.Max(lastWheelCollision, lastMoveTime) > cantMoveDelaySeconds) {
        lost = true;
      }

      if (isMotorcycle && mudParticles != null) {
        mudParticles.enableEmission = doMud;
        // The emission rate follows the left wheel's spin: 500 degrees per second gives a rate of
        // 100.
        mudParticles.emissionRate = Mathf.Abs(leftWheelJoint.jointSpeed) / 5f;
        // Cleared every step, so emission continues only while the mud subscription keeps setting
        // it.
        doMud = false;
      }

      lastState = accelerate;
    }

    /// <summary>
    /// Velocity projected onto the body's right axis; negative when the car rolls backwards.
    /// </summary>
    protected float calcForwardVelocity() {
      return Vector3.Dot(
        body.transform.right.normalized,
        body.velocity
      );
    }

    public override void init(bool realPlayer = false) {
      wheelJoints = (
        from c in gameObject.GetComponentsInChildren<WheelJoint2D>()
        where c.useMotor
        select c
      ).ToArray();

      hingeJoints = (
        from c in
        gameObject.GetComponentsInChildren<HingeJoint2D>()
        where c.useMotor && c.gameObject.name.Contains("wheel")
        select c
      ).ToArray();

      // Case-insensitive name match; leftWheelJoint must be found when isMotorcycle or
      // lowerSpeedWhenFrontWheelNotTouching is set, because both setups below dereference it.
      foreach (var wj in hingeJoints) {
        var name = wj.gameObject.name.ToLower();
        if (name.Contains("left")) {
          leftWheelJoint = wj;
        } else if (name.Contains("right")) {
        }
      }
      sliders = (
        from c in
        gameObject.GetComponentsInChildren<SliderJoint2D>()
        where c.useMotor
        select c
      ).ToArray();

      var rigidbodies = gameObject.GetComponentsInChildren<Rigidbody2D>();

      // Wheels are the rigidbodies on layer 8 or 17.
      wheels = (
        from b in rigidbodies
        where b.gameObject.layer == 8 || b.gameObject.layer == 17
        select b
      ).ToArray();

      // All wheel collisions are merged into one stream, and joinObs needs at least one wheel.
      var collisionObs = joinObs((
        from b in wheels
        select b.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay
      ).ToArray());

      if (lowerSpeedWhenFrontWheelNotTouching) {
        leftWheelJoint.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay
          .subscribe(c => lastWheelLeftCollision = Time.time);
      }
      if (isMotorcycle) {
        mudParticles = gameObject.getComponentInChildren<ParticleSystem>(true);
        // Mud
        leftWheelJoint.gameObject.EnsureComponent<Collision2DObs>().collisionEnterStay
          .subscribe(c => {
            // Layer 18 is the one Level gives to terrain left on the default layer; contact with
            // it turns mud on for the next step.
            if (c.gameObject.layer == 18) {
              doMud = true;
            }
          });
        // Only the real player's car forwards collision forces into collisionForcesWithTerrain.
        if (realPlayer) {
          foreach (var rb in rigidbodies) {
            rb.gameObject.EnsureComponent<MotorcycleCollision2DForce>()
              .collisionForce.subscribe(collisionForcesWithTerrain.push);
          }
        }
      }

      // automatically ok at start
      lastWheelCollision = Time.time;
      collisionObs.subscribe(c => lastWheelCollision = Time.time);

      // Runs last so that the two physics steps in base.init see the joint arrays and timestamps
      // already set.
      base.init(realPlayer);
    }
  }
}
