/*
 * Boat variant of the car. Each physics step applies a motor force at the motor trigger's position
 * while that trigger reports an overlap, plus a constant rightward push, and both are scaled down
 * near maxSpeed. The step also keeps the motor particle parent level. When the boat has stayed
 * upside down and slow for too long, it tweens the boat's rotation back to zero. lastOK and
 * lastMoveTime are the timestamps that time this recovery, and init seeds lastOK before the base
 * setup runs.
 */
using UnityEngine;
using Assets.Code.Utils;
using DG.Tweening;

namespace Assets.Code {
  class BoatCar : BaseCar {
    [SerializeField] Trigger2DStay motorTrigger = null;

    [SerializeField] float forceRight = 100f;
    [SerializeField] float motorForce = 100f;
    [SerializeField] float maxSpeed = 20f;
    [SerializeField] bool smoothMaxSpeed = false;
    [SerializeField] float smoothMaxSpeedWindow = 5f;

    [SerializeField] float rotationThreshold = 80f;
    [SerializeField] float cantMoveDelaySeconds = 4f;
    [SerializeField] float movingVelocityThreshold = 5f;

    [SerializeField] ParticleSystem motorParticles = null;
    [SerializeField] Transform particlesParent = null;

    bool flippedOver = false;

    float lastMoveTime = 0;
    float lastOK = 0;

    public override void updatePhysicsInner(bool accelerate, bool backwards, float tilt) {
      var speed = body.velocity.magnitude;

      // The cap applies only when moving right: with maxSpeed 20, speed 21 moving left keeps
      // accelerating.
      if (body.velocity.x > 0 && speed > maxSpeed) accelerate = false;

      var speedModifier = 1f;
      if (accelerate && smoothMaxSpeed) {
        var minSpeedToModifySpeed = maxSpeed - smoothMaxSpeedWindow;
        if (speed > minSpeedToModifySpeed) {
          // Linear falloff across the last window below maxSpeed: with maxSpeed 20 and window 5,
          // speed 17.5 gives 0.5, and speed 20 or more gives 0 because Lerp clamps.
          speedModifier = Mathf.Lerp(1f, 0f, (speed - minSpeedToModifySpeed) / smoothMaxSpeedWindow);
        }
      }
      var z = body.transform.eulerAngles.z;
      // Upright means z is within 90 degrees of zero; any z from 90 to 270 counts as flipped.
      flippedOver = !(z < 90 || z > 270);
      if (accelerate && motorTrigger.triggerActive && !flippedOver) {
        // Thrust points along the motor trigger's local right axis, so it follows the hull's tilt.
        Vector2 forceDir = motorTrigger.transform.TransformDirection(Vector3.right);
        forceDir.Normalize();
        var force = forceDir * (motorForce * speedModifier);
        body.AddForceAtPosition(force, motorTrigger.transform.position);
        motorParticles.enableEmission = true;
      } else {
        motorParticles.enableEmission = false;
      }
      {
        // Resets the parent's world z rotation each step, so the particles stay level whatever the
        // hull angle.
        var euler = particlesParent.eulerAngles;
        euler.z = 0f;
        particlesParent.eulerAngles = euler;
      }
      // The plain push is withheld while the boat spins faster than rotationThreshold degrees per
      // second in either direction.
      var rotationEnough = Mathf.Abs(body.angularVelocity) > rotationThreshold;
      if (accelerate && !flippedOver && !rotationEnough) {
        body.AddForce(new Vector2(forceRight * speedModifier, 0));
      }
      if (body.velocity.magnitude >= movingVelocityThreshold) {
        lastMoveTime = Time.time;
      }
      // Prevent forgetting about the car
      float rotation() => body.rotation % 360f;
      void rotate(float f) => body.MoveRotation(f);
      if (!flippedOver) {
        lastOK = Time.time;
      } else if (Time.time - Mathf.Max(lastOK, lastMoveTime) > cantMoveDelaySeconds) {
        lastOK = Time.time;
        DOTween.To(
          rotation,
          rotate,
          0, 1f
        );
      }
    }
    public override void init(bool realPlayer = false) {
      lastOK = Time.time;
      base.init(realPlayer);
    }
  }
}
