/*
 * Runs the game's vehicles, hill generators, tile swapping and particle pooling through the test
 * host and checks each against fixed numbers. Most tests start Main, open a level through go, then
 * add keys to the static Host.keys and advance simulated time with Host.run or Host.frame. Only
 * after that do they read bodies, wheel joints, particle systems and Spine slots. Private Car
 * fields are changed by reflection through set, so those field names must stay as they are. Keys
 * stay held between steps until a test clears Host.keys itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Firefighters;
using Assets.Code.Utils;
using Example;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests {
  public class CarTests : Play {
    /// <summary>
    /// Farm opens directly. Any other world first has its tile tapped, is unlocked permanently, and
    /// gets Escape held for 0.2 s to leave the screen the tap opened. Only then does playLevel
    /// start the world, and its car is returned.
    /// </summary>
    static BaseCar go(string world) {
      Game.start("Main");
      if (world != "Farm") { tap(world); find<Main>().selectedWorld.value.unlockPermanently(); hold(KeyCode.Escape, .2f); }
      return playLevel(world).car;
    }

    /// <summary>
    /// The field is looked up on typeof(Car) only. A field that is renamed or declared elsewhere
    /// makes GetField return null, and SetValue then throws.
    /// </summary>
    static void set(object o, string f, object v) => typeof(Car).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);
    /// <summary>
    /// Moves only the transform, so the body keeps its current velocity.
    /// </summary>
    static void move(BaseCar c, float x, float y) => c.body.transform.position += new Vector3(x, y, 0);
    static float vx(BaseCar c) => c.body.velocity.x;
    /// <summary>
    /// Precision 3 rounds both values to three decimals before comparing.
    /// </summary>
    static void near(double e, double a) => Assert.Equal(e, a, 3);
    /// <summary>
    /// The key stays in Host.keys after the run, so callers clear it when it should be released.
    /// </summary>
    static void press(KeyCode k, float s) { Host.keys.Add(k); Host.run(s); }

    [Fact] // Job 8, Car: go drives the wheel motors up to max speed, above it they stop; brakeWhenReleased holds them once released.
    public void CarDrivesToMaxSpeedAndBrakes() {
      var c = go("Farm");
      var j = c.GetComponentsInChildren<WheelJoint2D>();
      Assert.Equal(2, j.Length);
      press(KeyCode.Space, .3f);
      Assert.All(j, w => Assert.True(w.useMotor && w.motor.motorSpeed == -1500 && w.motor.maxMotorTorque == 50));
      set(c, "brakeWhenReleased", true);
      set(c, "brakeWheelForce", 80f);
      // Three seconds takes the car past its max speed. By then the motors are off and the speed
      // sits in the 8..8.4 band.
      Host.run(3);
      Assert.InRange(vx(c), 8, 8.4f);
      Assert.True(c.body.transform.position.x > 15);
      Assert.All(j, w => Assert.False(w.useMotor));
      // Releasing Space lets brakeWhenReleased act: the motors hold at speed 0 with the torque of
      // 80 set just above.
      Host.keys.Clear();
      Host.run(.1f);
      Assert.All(j, w => Assert.True(w.useMotor && w.motor.motorSpeed == 0 && w.motor.maxMotorTorque == 80));
    }

    [Fact] // Job 8, Motorcycle: mud once the left wheel lands on terrain, landing forces; advanced mode: Up drives, arrows only steer.
    public void MotorcycleMudAndAdvancedControls() {
      var c = (Car)go("Hills");
      var mud = c.transform.Find("Mud").GetComponent<ParticleSystem>();
      var (g, hits) = (find<HillGeneratorSinus>(), new List<float>());
      // Picks the first x in 10..89 where the hill at x-1 lies more than 0.2 above the hill at
      // x+1, a downhill spot. The bike is then dropped 4 units above it with no velocity.
      var x = Enumerable.Range(10, 80).First(i => g.hillFunctionScaled(i - 1) > g.hillFunctionScaled(i + 1) + .2);
      (c.body.transform.position, c.body.velocity) = (new Vector3(x, (float)g.hillFunctionScaled(x) + 4, 0), Vector2.zero);
      Host.run(.1f);
      // After 0.1 s the bike is still falling, so no mud yet.
      Assert.False(mud.enableEmission);
      // Collects every impact force reported during the fall; at least one must exceed 5.
      c.collisionForcesWithTerrain.subscribe(hits.Add);
      Host.run(1.5f);
      Assert.True(mud.enableEmission);
      Assert.Contains(hits, h => h > 5);
      hold(KeyCode.RightArrow, .5f);
      hold(KeyCode.LeftArrow, .5f);
      // Equal half seconds of Right and Left must leave horizontal speed within ±0.1, so the
      // arrows add no drive of their own.
      Assert.InRange(vx(c), -.1f, .1f);
      hold(KeyCode.UpArrow, .5f);
      Assert.True(vx(c) > 3);
    }

    [Fact] // Job 8, BoatCar: the motor pushes only while its trigger is in water; lying flipped it turns upright after the delay.
    public void BoatPushesInWaterAndRightsItself() {
      var c = go("Sea");
      var motor = c.GetComponentInChildren<ParticleSystem>();
      press(KeyCode.Space, .3f);
      // Keeps the speed Space gave on dry ground, with the motor's particles off, as the baseline
      // for the water push.
      var dry = vx(c);
      Assert.False(motor.enableEmission);
      // The test relies on water lying 20 units ahead. Zeroing the velocity makes any gain over
      // dry + 2 come from the water push alone.
      move(c, 20, 0);
      c.body.velocity = Vector2.zero;
      Host.run(.3f);
      Assert.True(motor.enableEmission);
      Assert.True(vx(c) > dry + 2);
      Host.keys.Clear();
      c.body.velocity = Vector2.zero;
      c.body.rotation = 180;
      Host.run(3.5f);
      // Still at 180° after 3.5 s and upright within 1° of 0/360 two seconds later, so the
      // righting delay lies between 3.5 and 5.5 s.
      near(180, c.body.rotation);
      Host.run(2);
      Assert.True(c.body.rotation < 1 || c.body.rotation > 359);
    }

    [Fact] // Job 8, PonyCar: one eye, hair and tail left (eyes again after updates); idle, run, jump; torque back inside -45..45.
    public void PonyAnimatesTrimsSlotsAndLimitsRotation() {
      var c = go("Pony Land");
      var a = c.GetComponentInChildren<SkeletonAnimation>();
      string[] shown() => a.Skeleton.Slots.Where(s => s.Attachment != null).Select(s => s.data.Name).ToArray();
      var left = new[] { "body", "accessory hat", "accessory bow", "akis closed", "plaukai long", "uodega long" };
      Assert.Equal(left, shown());
      // An attachment forced onto slot 3 must be gone after one frame, so the trimming is applied
      // again on updates and not only at start.
      a.Skeleton.Slots[3].Attachment = new Spine.Attachment();
      Host.frame();
      Assert.Equal(left, shown());
      Assert.Equal("idle", a.AnimationName);
      press(KeyCode.Space, .03f);
      // After 0.03 s the run animation plays at a time scale below 1. After 0.6 s more, half of it
      // with Space released, the scale is above 4.
      Assert.Equal(("run", true), (a.AnimationName, a.timeScale < 1));
      Host.run(.5f);
      Host.keys.Clear();
      Host.run(.1f);
      Assert.Equal(("run", true), (a.AnimationName, a.timeScale > 4));
      // Lifting the car 5 units puts it in the air, which switches to jump.
      move(c, 0, 5);
      Host.run(.2f);
      Assert.Equal("jump", a.AnimationName);
      // At 60° the torque turns it back (sign -1), at 300° (that is -60°) the other way (+1), and
      // at 30°, inside the limits, not at all (0).
      foreach (var (rot, sign) in new[] { (60f, -1), (300f, 1), (30f, 0) }) {
        (c.body.rotation, c.body.angularVelocity) = (rot, 0);
        Host.run(.05f);
        Assert.Equal(sign, Math.Sign(c.body.angularVelocity));
      }
    }

    [Fact] // Job 8, FirefighterCar: water sprays while its button is held; the monkey button works only with a fire in reach, once per delay.
    public void FiretruckSpraysAndSpawnsMonkeys() {
      var c = go("Fire Rescue");
      var water = c.GetComponentInChildren<FirefighterCannon>().GetComponentInChildren<ParticleSystem>();
      var (hose, monkey) = (button("Water"), button("Monkey"));
      // Counts spawned monkeys by clone name among all bodies.
      int monkeys() => Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name is "Monkey(Clone)" or "Chimp(Clone)");
      // Sums emitted particles over all water splash clones, so a count that stops rising means no
      // new splashes.
      int splashes() => Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name == "Water Splash(Clone)").Sum(p => p.emitted);
      Host.click(monkey);
      Host.pointerDown(hose);
      Host.run(.5f);
      // With no fire in reach the monkey click spawns nothing, and the button shows alpha 0.5.
      Assert.Equal(0, monkeys());
      Assert.Equal(.5f, monkey.GetComponent<Image>().color.a);
      Assert.True(water.isPlaying);
      Assert.Equal(0, splashes());
      // The test relies on a fire coming within reach after moving 14 units right. From there the
      // spray makes splashes, and later the monkey button turns opaque.
      move(c, 14, 0);
      Host.run(.5f);
      Assert.True(splashes() > 0);
      Host.pointerUp(hose);
      Host.frame();
      var n = splashes();
      Host.run(.5f);
      Assert.False(water.isPlaying);
      // After pointerUp and one frame, the count must not rise, so spraying stops at release.
      Assert.Equal(n, splashes());
      Assert.Equal(1f, monkey.GetComponent<Image>().color.a);
      Host.click(monkey);
      Host.click(monkey);
      Host.run(.5f);
      // Two clicks in a row give one monkey; the second falls inside the delay.
      Assert.Equal(1, monkeys());
      Host.run(.6f);
      Host.click(monkey);
      Host.frame();
      // After 1.1 s since the first spawn the delay has passed, and a third click spawns a second
      // monkey within one frame.
      Assert.Equal(2, monkeys());
    }

    [Fact] // Job 14: hill tiles move ahead of the camera and coins are laid ahead on the sinus hills; edit mode rebuilds and previews.
    public void EndlessHills() {
      var c = go("Hills");
      var (g, t) = (find<HillGeneratorSinus>(), find<HillTerrain>());
      c.body.transform.position = new Vector3(160, (float)g.hillFunctionScaled(160) + 3, 0);
      Host.run(1);
      var cam = Camera.main.transform.position.x;
      // With the camera near x 160, the tiles' second vertices sit at 100 and 200, and every
      // vertex of the second tile lies on hillFunctionScaled.
      Assert.Equal(new[] { 100f, 200f }, new[] { t.terrain1, t.terrain2 }.Select(x => x.Path.pathVerts[1].x));
      Assert.All(t.terrain2.Path.pathVerts, p => near(g.hillFunctionScaled(p.x), p.y));
      // Only coins more than 20 units ahead of the camera are checked; each must sit 1.5 above the
      // hill.
      var coins = Object.FindObjectsOfType<BoxCollider2D>().Where(b => b.CompareTag("coin")).Select(b => b.transform.position).Where(p => p.x > cam + 20).ToList();
      Assert.NotEmpty(coins);
      Assert.All(coins, p => near(g.hillFunctionScaled(p.x) + 1.5, p.y));
      // With isPlaying off, the next frame takes the edit-mode path: the new generator fills its
      // terrain and collider, and the display draws its debug lines.
      Application.isPlaying = false;
      var h = new GameObject().AddComponent<Ferr2DT_PathTerrain>().gameObject.AddComponent<HillGenerator>();
      (h.scale, h.vars) = (new Vector2(20, 2), g.vars);
      h.gameObject.AddComponent<HillGeneratorDisplay>().generator = g;
      Host.frame();
      var path = h.GetComponent<Ferr2DT_PathTerrain>().Path.pathVerts;
      Assert.Equal(10, path.Count);
      // Scale (20, 2) with 10 points gives x = 2i and y = 2 · hillFunction(i / 10). For example,
      // point 3 is at x 6 with height 2 · hillFunction(0.3).
      for (var i = 0; i < 10; i++) { near(2 * i, path[i].x); near(h.hillFunction(i / 10.0) * 2, path[i].y); }
      Assert.Equal(path, h.GetComponent<EdgeCollider2D>().points);
      Assert.Equal(12, Debug.lines.Count);
      // Of the 12 drawn lines, the last ends on the main generator's hill at x 110.
      Assert.Equal(new Vector3(110, (float)g.hillFunctionScaled(110), 0), Debug.lines[11].to);
    }

    [Fact] // Job 18: WaterSplash pools water, mud and smoke; strength under 0.45 makes none; each goes back after 5 s and is reused.
    public void EffectsArePooled() {
      Game.start("Main");
      var at = new Vector3(3, 4, 0);
      WaterSplash.splash(at, 1);
      WaterSplash.splash(at, .5f, 2);
      WaterSplash.smoke(at);
      // Strength 1 gives 10 water particles, 0.5 gives 5, and smoke gives 5. Strength 0.44 is
      // under the 0.45 limit and adds nothing, so three systems are live.
      WaterSplash.splash(at, .44f, 2);
      ParticleSystem[] live() => Object.FindObjectsOfType<ParticleSystem>();
      var fx = live().OrderBy(p => p.name).ToArray();
      Assert.Equal(new[] { ("Mud Splash(Clone)", 5), ("Smoke(Clone)", 5), ("Water Splash(Clone)", 10) }, fx.Select(p => (p.name, p.emitted)));
      Assert.All(fx, p => Assert.Equal(at, p.transform.position));
      Host.run(4.9f);
      Assert.Equal(3, live().Length);
      Host.run(.2f);
      // All three are still alive at 4.9 s and returned by 5.1 s.
      Assert.Empty(live());
      // Returned systems sit under one pool parent per kind.
      Assert.Equal(new[] { "Splash mud pool", "Smoke pool", "Splash pool" }, fx.Select(p => p.transform.parent.name));
      WaterSplash.splash(at, 1);
      // The next water splash takes the pooled system back instead of making a new one.
      Assert.Same(fx[2], live().Single());
    }

    [Fact] // HillGeneratorBase.generateSegment: one point before start and after end, steps + 3 points, scaled heights, list reused, steps capped.
    public void SegmentPoints() {
      var g = new GameObject().AddComponent<HillGeneratorSinus>();
      (g.scale, g.vars) = (new Vector2(20, 2), new[] { new Vector3(1, .3f, 6) });
      // The list starts with one stale point, so the count of 13 below proves it is cleared first.
      var l = new List<Vector2> { Vector2.one };
      // From 10 to 30 in steps of 2 gives 11 points, plus one at 8 and one at 32, so 13 in all.
      g.generateSegment(l, 10, 30, 2);
      Assert.Equal(13, l.Count);
      for (var i = 0; i < 13; i++) { near(8 + 2 * i, l[i].x); near(g.hillFunction((8 + 2 * i) / 20.0) * 2, l[i].y); }
      // Step 1 over a million units would give 1,000,003 points. Only 100,003 come out, so steps
      // are capped at 100,000 and the step widens to 10, and the last x is 1e6 + 10.
      g.generateSegment(l, 0, 1e6, 1);
      Assert.Equal(100003, l.Count);
      near(1e6 + 10, l[^1].x);
    }

    [Fact] // HillTerrain: half a tile before the edge the left tile moves ahead; back past 1.67 tiles the right one moves behind.
    public void HillTilesSwapBothWays() {
      var cam = new GameObject().AddComponent<Camera>();
      cam.tag = "MainCamera";
      var t = new GameObject().AddComponent<HillTerrain>();
      var g = t.gameObject.AddComponent<HillGeneratorSinus>();
      (g.scale, g.vars) = (Vector2.one, new Vector3[0]);
      (t.generator, t.terrain1, t.terrain2) = (g, new GameObject().AddComponent<Ferr2DT_PathTerrain>(), new GameObject().AddComponent<Ferr2DT_PathTerrain>());
      // Tiles are 100 wide at scale one. With the camera at 100 they sit at 0 and 100, and at 151
      // at 100 and 200. At 140 they stay there, and back at 130 they return to 0 and 100.
      foreach (var (x, a, b) in new[] { (100f, 0f, 100f), (151f, 100f, 200f), (140f, 100f, 200f), (130f, 0f, 100f) }) {
        cam.transform.position = new Vector3(x, 0, 0);
        Host.run(.05f);
        Assert.Equal(new[] { a, b }, new[] { t.terrain1, t.terrain2 }.Select(p => p.Path.pathVerts[1].x));
      }
      // The moved tile's collider points must match its new path.
      Assert.Equal(t.terrain1.Path.pathVerts, t.terrain1.GetComponent<EdgeCollider2D>().points);
    }

    [Fact] // Car: no push above maxSpeed moving right, smoothMaxSpeed scales force and wheel speed; BoatCar: no push lying in 90..270.
    public void PushRules() {
      Game.start("Main");
      var m = find<Main>();
      // Sets speed and rotation, clears force, runs one physics step with the push input on, and
      // returns the horizontal force.
      float push(BaseCar c, float v, float rot = 0) {
        (c.body.velocity, c.body.rotation, c.body.force) = (new Vector2(v, 0), rot, Vector2.zero);
        c.updatePhysics(true);
        return c.body.force.x;
      }
      var car = Object.Instantiate(m.defaultCar);
      car.init();
      // Speeds 7 and 8 still get 20 and 8.5 gets none. Speed -9, moving left, still gets 20, so
      // the cut only applies moving right.
      Assert.Equal(new[] { 20f, 20f, 0f, 20f }, new[] { 7f, 8f, 8.5f, -9f }.Select(v => push(car, v)));
      set(car, "smoothMaxSpeed", true);
      // With smoothing, speed 2 gets the full 20, 8 gets none, and 5.5 gets half, 10.
      Assert.Equal(new[] { 20f, 0f, 10f }, new[] { 2f, 8f, 5.5f }.Select(v => push(car, v)));
      // Left over from the 5.5 push: half of the full wheel speed of -1500.
      Assert.Equal(-750, car.GetComponentInChildren<WheelJoint2D>().motor.motorSpeed);
      var boat = Object.Instantiate(m.data.worlds[2].customCar);
      boat.init();
      // The boat pushes 12 at 89° and 271° but nothing from 91° to 269°, where it lies flipped.
      Assert.Equal(new[] { 12f, 0f, 0f, 0f, 12f }, new[] { 89f, 91f, 180f, 269f, 271f }.Select(r => push(boat, 0, r)));
    }
  }
}
