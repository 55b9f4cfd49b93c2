/*
 * Car subclass that animates a Spine pony and limits its tilt. Each physics step picks the jump,
 * run or idle animation from wheel contact and forward speed. It pushes the body back with torque
 * when its z rotation leaves the min/max range, then runs the ordinary Car step. init sorts the
 * skeleton slots by name prefix and clears attachments so that only the last slot of each eye,
 * hair and tail group keeps one, and it repeats the eye clearing after every skeleton update.
 */
using System;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code {
  class PonyCar : Car {
    [Header("Pony stuff")]
    [SerializeField] SkeletonAnimation ponyAnimation;
    [SpineAnimation] public string runAnimation;
    [SpineAnimation] public string idleAnimation;
    [SpineAnimation] public string jumpAnimation;
    [SerializeField] float velocityAnimationScale = 1;
    [SerializeField] float idleanimationMaxSpeed = 1;

    [SerializeField] float minRotation = -45;
    [SerializeField] float maxrotation = 45;
    [SerializeField] float rotateBackForce = 50;

    public override void updatePhysicsInner(bool accelerate, bool goBack, float tilt) {
      var forwardVelocity = calcForwardVelocity();
      var fastEnough = Mathf.Abs(forwardVelocity) > idleanimationMaxSpeed;

      // Airborne when no wheel has touched anything for 0.06 seconds, going by the timestamp Car's
      // init subscriptions keep.
      var inAir = Time.time - lastWheelCollision > 0.06f;

      if (inAir) {
        ponyAnimation.timeScale = 1;
        ponyAnimation.AnimationName = jumpAnimation;
      } else {
        if (fastEnough || accelerate) {
          // Run speed scales with forward velocity: velocity 4 with scale 1.5 plays at 6x, and
          // rolling backwards gives a negative scale.
          ponyAnimation.timeScale = forwardVelocity * velocityAnimationScale;
          ponyAnimation.AnimationName = runAnimation;
        } else {
          ponyAnimation.timeScale = 1;
          ponyAnimation.AnimationName = idleAnimation;
        }
      }

      var rot = body.transform.localEulerAngles.z;
      // Maps 0..360 to -180..180 so the range check works in both directions; 350 becomes -10.
      if (rot > 180) {
        rot = rot - 360;
      }
      if (rot < minRotation || rot > maxrotation) {
        float force = -rotateBackForce;
        // The torque sign points back into range, so below minRotation it is +rotateBackForce.
        if (rot < minRotation) force = -force;
        body.AddTorque(force);
      }

      base.updatePhysicsInner(accelerate, goBack, tilt);
    }

    public override void init(bool realPlayer = false) {
      var slots = ponyAnimation.Skeleton.Slots;

      var accessories = new List<Slot>();
      var eyes = new List<Slot>();
      var hairs = new List<Slot>();
      var tails = new List<Slot>();

      foreach (Slot slot in slots) {
        var name = slot.data.Name;
        if (name.StartsWith("accessory")) {
          accessories.Add(slot);
        } else if (name.StartsWith("akis")) {
          eyes.Add(slot);
        } else if (name.StartsWith("plaukai")) {
          hairs.Add(slot);
        } else if (name.StartsWith("uodega")) {
          tails.Add(slot);
        }
      }

      // Keeps the eye group reduced to its last slot after every skeleton update, not only once
      // here.
      ponyAnimation.UpdateComplete += (SkeletonRenderer skeletonRenderer) => {
        leaveOne(eyes);
      };
      leaveOne(eyes);
      leaveOne(hairs);
      leaveOne(tails);

      base.init(realPlayer);
    }
    static void leaveOne(List<Slot> slots) {
      // Clears every slot but the last; an empty or single-slot list is left unchanged.
      for (int i = 0; i < slots.Count - 1; i++) {
        slots[i].Attachment = null;
      }
    }
  }
}
