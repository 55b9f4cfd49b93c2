/*
 * Runs the example game end to end on top of Play: each test boots a fresh engine and prefs file,
 * starts a scene, walks the menus to a PlayScreen, then drives the car with held keys, taps and
 * frame steps, or sends trigger and collision messages straight to level parts. The static helpers
 * read the live car and screen through PlayScreen.instance, so they work only while a level is
 * open. Results are caught by subscribing to the screen's finished stream before the level ends.
 * The part and send helpers place a trigger on the car and read each part's effect back from the
 * body's velocity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code;
using Assets.Code.GamePlugins;
using Assets.Code.Screens;
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.Functional;
using Example;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests {
  public class PlayTests : Play {
    /// <summary>
    /// Stores the car's position at init, so a test can check that plugins on a world object run
    /// after the car has been spawned.
    /// </summary>
    class Plugin : BaseGamePlugin {
      public Vector3 at;
      public override void init(WorldBinding w, PlayScreen s) => at = s.car.transform.position;
    }

    /// <summary>
    /// These are read again on each access, so after a restart or a new level they point at the
    /// current car; with no PlayScreen open they fail.
    /// </summary>
    static BaseCar car => PlayScreen.instance.car;
    static Rigidbody2D body => car.body;
    static Vector3 pos => body.transform.position;
    static Collider2D bodyC => body.GetComponent<Collider2D>();
    static Collider2D wheel => car.leftWheel.GetComponent<Collider2D>();
    /// <summary>
    /// Each read makes a new collider that belongs to no car, used as a non-car object entering
    /// triggers.
    /// </summary>
    static Collider2D stranger => new GameObject().AddComponent<BoxCollider2D>();
    static string sprite(Component c) => c.GetComponent<SpriteRenderer>().sprite.name;
    /// <summary>
    /// Uses the single active Screen, so it fails while two screens exist or when child n has no
    /// Text.
    /// </summary>
    static string text(string n) => active.transform.Find(n).GetComponent<Text>().text;
    static RectTransform goButton => (RectTransform)PlayScreen.instance.transform.Find("Go");
    static PlayScreen go(int level = 1) { Game.start("Main"); return playLevel("Farm", level); }
    static void step() => Host.run(0.05f);

    /// <summary>
    /// The list must be created before the level ends to catch every result; the tests read _1 as
    /// the won flag and _2 as the seconds shown under Time.
    /// </summary>
    static List<Tpl<bool, float, int, int>> results(PlayScreen ps) {
      var l = new List<Tpl<bool, float, int, int>>();
      ps.finished.subscribe(l.Add);
      return l;
    }

    // A 2x2 level trigger with T, placed on the car so it touches it at the next physics step.
    static T part<T>() where T : Component {
      var g = new GameObject(typeof(T).Name);
      // Parented under the scene's Level object; if no object named Level exists, Find returns
      // null and reading its transform throws.
      g.transform.SetParent(GameObject.Find("Level").transform);
      // Centred on the car body with a 2 by 2 box, so it already overlaps the body and step() lets
      // physics report the enter.
      g.transform.position = pos;
      var c = g.AddComponent<BoxCollider2D>();
      (c.isTrigger, c.size) = (true, new Vector2(2, 2));
      return g.AddComponent<T>();
    }

    // The car's velocity after the engine sends the message from a standstill.
    static Vector2 send(Component to, object arg, string m = "OnTriggerEnter2D") {
      // Zeroing first makes the result exactly what the handler added or set, so Vector2.zero
      // means the message was ignored.
      body.velocity = Vector2.zero;
      to.gameObject.sendMessage(m, arg);
      return body.velocity;
    }

    [Fact] // job 7: spawn at Start Position with sprites, Space/RightArrow/touch go, camera follows, coins vanish and count, finish wins after its delay, plugins init
    public void PlaysALevel() {
      Game.start("Main");
      // The plugin is added after the scene starts but before the level opens, so its init must
      // see the car at the start position (0, 2, 0).
      var plugin = find<Main>().data.worlds[0].gameObject.AddComponent<Plugin>();
      var ps = playLevel();
      var r = results(ps);
      float crossed = 0, won = 0;
      // Keeps only the first crossing time, so won minus crossed measures the delay from the first
      // touch of the finish.
      car.finishTrigger.subscribe(_ => crossed = crossed > 0 ? crossed : Time.time);
      ps.finished.subscribe(_ => won = Time.time);
      Assert.True(plugin.at == new Vector3(0, 2, 0));
      Assert.Equal(("red car", "wheel", "wheel"), (sprite(body), sprite(car.leftWheel), sprite(car.rightWheel)));
      hold(KeyCode.Space, 1);
      Host.run(0.1f);
      hold(KeyCode.RightArrow, 0.5f);
      Host.run(0.1f);
      Host.mouseButton = true;
      Host.run(0.5f);
      Host.mouseButton = false;
      Host.run(2);
      Assert.InRange(body.velocity.x, 7.9f, 8.1f);
      // The camera must lead the car by 7 units on x, to three decimals.
      Assert.Equal(pos.x + 7, ps.camera.transform.position.x, 3);
      Assert.DoesNotContain(Object.FindObjectsOfType<Collider2D>(), c => c.CompareTag("coin"));
      // Five more seconds reach the finish and pass its delay; the single result must be a win
      // with 3 and 3 in its last two fields.
      Host.run(5);
      Assert.Equal((true, 3, 3), (r.Single()._1, r[0]._3, r[0]._4));
      Assert.InRange(won - crossed, 0.49f, 0.53f);
      Assert.IsType<LevelFinishedScreen>(active);
    }

    [Fact] // job 9: result won or lost counting from 0 to coins x 5 + 20; a first win raises progress (next opens level 2) and sends analytics; restart plays again
    public void Result() {
      var ps = go();
      var r = results(ps);
      string first = null;
      // ??= keeps the text from the first finished event, before the counter has run, so it must
      // read 0.
      ps.finished.subscribe(_ => first ??= text("Score"));
      hold(KeyCode.Space, 9);
      // 35 is 3 coins times 5 plus 20; Time is the whole seconds of the result followed by s.
      Assert.Equal(("0", "Won", "35", (int)r[0]._2 + "s"), (first, active.nameSuffix, text("Score"), text("Time")));
      Assert.Single(events, "Level-v2 | Completed first time | Farm Level 1 | ");
      Assert.Contains("Level-v2 Times till first completion | Farm Level 1 | 1 | ", events);
      tap("Next level");
      Assert.Equal("Farm Level 2", active.nameSuffix);
      // Dropping the body to y -30 ends level 2 as a loss; 20 is the score with no coins (0 times
      // 5 plus 20).
      body.transform.position = new Vector3(5, -30, 0);
      Host.run(1);
      Assert.Equal(("Lost", false, "20"), (active.nameSuffix, active.transform.Find("Won").gameObject.activeSelf, text("Score")));
      tap("Restart");
      // Restart reuses the same PlayScreen, and r keeps listening, so the second result brings the
      // count to 2.
      Assert.Same(ps, active);
      Assert.Equal("Farm Level 2", active.nameSuffix);
      Assert.InRange(pos.x, 0, 1);
      Assert.Equal(2, r.Count);
    }

    [Fact] // job 12: music and its toggle; the Tractor's own engine rising while driving; sound off silences it, coins and the engine; engine pitch by speed; coin sounds through the AudioBinding pool
    public void Sound() {
      Game.start("Main");
      var music = find<Main>().music;
      Assert.True(music.isPlaying);
      tap("music");
      Assert.False(music.isPlaying);
      var heard = new HashSet<AudioBinding>();
      // Runs s seconds at 60 frames each with Space held, adding every AudioBinding playing the
      // coin clip on any frame; Space is not removed here.
      void drive(float s) {
        Host.keys.Add(KeyCode.Space);
        for (var i = 0; i < s * 60; i++) {
          Host.frame();
          heard.UnionWith(Object.FindObjectsOfType<AudioBinding>().Where(b =>
            b.GetComponent<AudioSource>().isPlaying && b.GetComponent<AudioSource>().clip.name == "coin"));
        }
      }
      tap("Farm");
      tap(">");
      tap("tractor");
      tap("1");
      var own = car.carSprites.customAudio.GetComponent<AudioSource>();
      Assert.Equal(("tractor engine", true, false), (own.clip.name, own.isPlaying, PlayScreen.instance.GetComponent<AudioSource>().isPlaying));
      // The idle engine pitch sits between 0.8 and 0.9 and must rise to 1.3 to 1.5 after one
      // second of driving.
      Assert.InRange(own.pitch, 0.8f, 0.9f);
      drive(1);
      Assert.InRange(own.pitch, 1.3f, 1.5f);
      tap("sound");
      drive(1.5f);
      Assert.False(own.isPlaying);
      Assert.Empty(heard);
      // The restart boots on the same prefs file, so the sound-off choice is read back: the
      // default car's engine, the PlayScreen's own source, stays silent until sound is tapped on.
      restart();
      var engine = playLevel().GetComponent<AudioSource>();
      Assert.False(engine.isPlaying);
      tap("sound");
      Assert.Equal(0.8f, engine.pitch, 3);
      drive(3);
      Assert.Equal(1.2f, engine.pitch, 2);
      // heard is not cleared, and all sounds before the restart were off, so the two bindings come
      // from this drive and equal the two that exist: coin sounds reuse a pool of two.
      Assert.Equal((2, 2), (heard.Count, Object.FindObjectsOfType<AudioBinding>().Length));
    }

    [Fact] // job 13: level 2's jump pad carries a driving car over the pit; CarFunctions turns controls off and on; landing shakes the camera, the pad's push doesn't
    public void LevelParts() {
      // Stored before the level is opened so the Farm progress lets level 2 be picked.
      PlayerPrefs.SetInt("completed|Farm", 1);
      var ps = go(2);
      // A separate CarFunctions object switches the car's controls; while off, one second of Space
      // must leave the car under 1 unit per second.
      var cf = new GameObject().AddComponent<CarFunctions>();
      cf.setControlsActive(false);
      hold(KeyCode.Space, 1);
      Assert.InRange(body.velocity.x, 0, 1);
      cf.setControlsActive(true);
      int shakes = 0;
      float top = 0, calm = 0, shaken = 0;
      ps.onShake.subscribe(_ => shakes++);
      Host.keys.Add(KeyCode.Space);
      // Drives for at most 600 frames until x reaches 45; before x 36 the camera offset plus the
      // shake count must stay near zero, so the pad's push neither shakes nor moves the camera off
      // its 7-unit lead, and after 36 the landing must move it by more than 0.02.
      for (var i = 0; i < 600 && pos.x < 45; i++) {
        Host.frame();
        var d = Mathf.Abs(ps.camera.transform.position.x - pos.x - 7);
        if (pos.x < 36) (top, calm) = (Mathf.Max(top, pos.y), Mathf.Max(calm, d + shakes));
        else shaken = Mathf.Max(shaken, d);
      }
      Assert.True(top > 4 && calm < 0.01f && shakes > 0 && shaken > 0.02f && pos.x >= 45);
      Assert.InRange(pos.y, 1, 1.2f);
      Assert.Same(ps, active);
    }

    [Fact] // job 15: starting in "Sea Level 3" plays that level with the first world and its first car
    public void LevelTestMode() {
      // A world and level scene name skips the menus.
      Game.start("Sea Level 3");
      Assert.Same(PlayScreen.instance, active);
      Assert.Equal("Sea Level 3", active.nameSuffix);
      Assert.Equal(("red car", typeof(Car)), (sprite(body), car.GetType()));
      Assert.NotNull(GameObject.Find("Level/Water"));
      hold(KeyCode.Space, 1);
      Assert.True(pos.x > 3);
    }

    [Fact] // job 16: play button position and scale (pulse bounds too) from "game.play-button-pos-new"; a broken config is logged and changes nothing
    public void RemoteConfig() {
      Game.start("Main");
      Assert.Equal((-90f, -90f, 1.2f), (goButton.anchoredPosition.x, goButton.anchoredPosition.y, goButton.localScale.x));
      playLevel();
      float lo = 9, hi = 0;
      // Samples the pulse for 60 frames; it must span 1.2 to 1.32, which is 1.1 times the base
      // scale of 1.2.
      for (var i = 0; i < 60; i++, Host.frame()) (lo, hi) = (Mathf.Min(lo, goButton.localScale.x), Mathf.Max(hi, goButton.localScale.x));
      Assert.Equal((1.2, 1.32), (Math.Round(lo, 2), Math.Round(hi, 2)));
      Host.reset();
      // top is a string where a number is read, so the whole entry fails to parse.
      Game.setup(prefs, "{\"game.play-button-pos-new\": {\"right\": 0.1, \"top\": \"high\", \"scale\": 2}}");
      var (log, stdout) = (new StringWriter(), Console.Out);
      Console.SetOut(log);
      // The finally restores the console even if start throws, so later output is not lost.
      try { Game.start("Main"); } finally { Console.SetOut(stdout); }
      Assert.Contains("[warn]", log.ToString());
      var s = goButton.GetComponent<SinusoidScale>();
      // With the failed config the button keeps zero position and unit scale, and its pulse runs
      // from 1 to 1.1.
      Assert.True(goButton.anchoredPosition == Vector2.zero && goButton.localScale == Vector3.one && s.from == Vector3.one && s.to == Vector3.one * 1.1f);
    }

    [Fact] // PlayScreen: a car lying flipped loses only after 4 s without wheel contact; a fall below the death line after crossing the finish still wins after the delay
    public void EndsOnce() {
      var r = results(go());
      body.transform.rotation = Quaternion.Euler(0, 0, 180);
      // After 3.5 seconds flipped there is no result yet; one more second passes the 4-second
      // limit and gives a single loss.
      Host.run(3.5f);
      Assert.Empty(r);
      Host.run(1);
      Assert.False(Assert.Single(r)._1);
      tap("Restart");
      // The car is set past the finish first, so falling below -30 just after must not add a loss,
      // only the delayed win one second later.
      body.transform.position = new Vector3(54, 1.1f, 0);
      Host.run(0.1f);
      body.transform.position = new Vector3(54, -30, 0);
      Host.run(0.1f);
      Assert.Single(r);
      Host.run(1);
      Assert.Equal((2, true), (r.Count, r[1]._1));
    }

    [Fact] // ForceOnTrigger, VelocityOnTrigger, ForceOnTriggerLayer, ForceOnTriggerTag: one push per cooldown, onlyCarBody, velocity replaced, layer mask, tag
    public void ImpulseTriggers() {
      var ps = go();
      var f = part<ForceOnTrigger>();
      f.force = new Vector2(0, 6);
      // The real trigger enter pushes the body up by about 6 and pauses the camera shake; a second
      // message inside the cooldown gives nothing.
      step();
      Assert.InRange(body.velocity.y, 5, 6.01f);
      Assert.True(ps.shakeIsPaused());
      Assert.True(send(f, bodyC) == Vector2.zero);
      f.cooldown = 0;
      // With no cooldown the wheel is still ignored while onlyCarBody is on.
      Assert.True(send(f, wheel) == Vector2.zero);
      f.onlyCarBody = false;
      Assert.True(send(f, wheel) == new Vector2(0, 6));
      var v = part<VelocityOnTrigger>();
      v.velocity = new Vector2(3, 4);
      // The velocity part replaces the body's (5, 0) with (3, 4) instead of adding to it.
      body.velocity = new Vector2(5, 0);
      v.gameObject.sendMessage("OnTriggerEnter2D", bodyC);
      Assert.True(body.velocity == new Vector2(3, 4));
      Assert.True(send(v, bodyC) == Vector2.zero);
      v.cooldown = 0;
      v.gameObject.sendMessage("OnTriggerEnter2D", wheel);
      Assert.False(car.leftWheel.velocity == v.velocity);
      var l = part<ForceOnTriggerLayer>();
      l.layerMask = 1 << 8;
      var t = part<ForceOnTriggerTag>();
      (t.tag, body.gameObject.tag) = ("Player", "Player");
      var (o, up) = (Vector2.zero, new Vector2(0, 10));
      // The layer trigger answers the wheel but not the body, then ignores the wheel inside its
      // cooldown; the tag trigger ignores the wheel, answers the tagged body, then ignores it
      // inside its cooldown; each push is (0, 10).
      Assert.Equal(new[] { o, up, o, o, up, o }, new[] { send(l, bodyC), send(l, wheel), send(l, wheel), send(t, wheel), send(t, bodyC), send(t, bodyC) });
    }

    [Fact] // ForceOnCollision: a wheel landing on it pushes the car's body once per cooldown; other bodies only without onlyCar; a layer 8 part off any car is ignored
    public void CollisionForce() {
      go();
      var g = new GameObject("Bumper");
      // Placed 1.6 below the body with a 4-wide box, so the wheels land on it at the next step.
      g.transform.position = pos - new Vector3(0, 1.6f, 0);
      g.AddComponent<BoxCollider2D>().size = new Vector2(4, 1);
      var f = g.AddComponent<ForceOnCollision>();
      f.force = new Vector2(0, 6);
      step();
      Assert.InRange(body.velocity.y, 5, 6.01f);
      // A second collision from the body inside the cooldown gives no push.
      Assert.True(send(f, new Collision2D { gameObject = body.gameObject, rigidbody = body }, "OnCollisionEnter2D") == Vector2.zero);
      f.cooldown = 0;
      var crate = new GameObject("Crate").AddComponent<Rigidbody2D>();
      crate.isKinematic = true;
      var hit = new Collision2D { gameObject = crate.gameObject, rigidbody = crate };
      // While onlyCar is on, a body off any car is ignored; with it off, layer 8 is still ignored,
      // and on layer 0 the crate's own velocity becomes the force.
      g.sendMessage("OnCollisionEnter2D", hit);
      Assert.True(crate.velocity == Vector2.zero);
      f.onlyCar = false;
      crate.gameObject.layer = 8;
      g.sendMessage("OnCollisionEnter2D", hit);
      Assert.True(crate.velocity == Vector2.zero);
      crate.gameObject.layer = 0;
      g.sendMessage("OnCollisionEnter2D", hit);
      Assert.True(crate.velocity == new Vector2(0, 6));
    }

    [Fact] // EnableOnTrigger (every script on the target, cooldown), DisableEnableGOOnTrigger, DisableEnableBehaviourOnTrigger: car parts only; unassigned ones remove themselves
    public void EnableTriggers() {
      go();
      var (gate, other, box, loose) = (new GameObject(), new GameObject(), new GameObject(), new GameObject());
      var (a, b) = (gate.AddComponent<SinusoidScale>(), gate.AddComponent<CarFunctions>());
      var (c, d) = (other.AddComponent<SinusoidScale>(), other.AddComponent<CarFunctions>());
      a.enabled = b.enabled = false;
      var (e, o, h) = (part<EnableOnTrigger>(), part<DisableEnableGOOnTrigger>(), part<DisableEnableBehaviourOnTrigger>());
      (e.behaviour, o.go, h.behaviour) = (b, box, c);
      foreach (var t in new[] { typeof(EnableOnTrigger), typeof(DisableEnableGOOnTrigger), typeof(DisableEnableBehaviourOnTrigger) }) loose.AddComponent(t);
      step();
      // EnableOnTrigger switches on every script on b's object, so a and b are on; the behaviour
      // trigger switches c off and leaves d; the object trigger hides box.
      Assert.Equal((true, true, false, true, false), (a.enabled, b.enabled, c.enabled, d.enabled, box.activeSelf));
      // The three parts with nothing assigned have removed themselves.
      Assert.Empty(loose.GetComponents<MonoBehaviour>());
      // One second passes every cooldown before the checks below.
      Host.run(1);
      (a.enabled, b.enabled, c.enabled) = (false, false, true);
      box.SetActive(true);
      // A collider from no car changes nothing.
      foreach (var x in new Component[] { e, o, h }) x.gameObject.sendMessage("OnTriggerEnter2D", stranger);
      Assert.Equal((false, true, true), (a.enabled, c.enabled, box.activeSelf));
      e.gameObject.sendMessage("OnTriggerEnter2D", wheel);
      Assert.True(a.enabled && b.enabled);
      a.enabled = false;
      // The second wheel enter falls inside the cooldown, so a stays off.
      e.gameObject.sendMessage("OnTriggerEnter2D", wheel);
      Assert.False(a.enabled);
    }

    [Fact] // AnalyticsOnTrigger: one event per cooldown from car parts; UnityEventOnTrigger: car body only, once unless onlyOnce is off
    public void EventTriggers() {
      go();
      var an = part<AnalyticsOnTrigger>();
      (an.action, an.label) = ("Pad", "L1");
      var ue = part<UnityEventOnTrigger>();
      var n = 0;
      ue.onTrigger = new UnityEvent();
      ue.onTrigger.AddListener(() => n++);
      // The real enter gives one analytics event and one UnityEvent call.
      step();
      var ev = "Custom trigger | Pad | L1 | ";
      Assert.Single(events, ev);
      Assert.Equal(1, n);
      // onlyOnce blocks a repeat; once it is off, the wheel is still ignored and only the body
      // fires again.
      ue.gameObject.sendMessage("OnTriggerEnter2D", bodyC);
      ue.onlyOnce = false;
      ue.gameObject.sendMessage("OnTriggerEnter2D", wheel);
      Assert.Equal(1, n);
      ue.gameObject.sendMessage("OnTriggerEnter2D", bodyC);
      Assert.Equal(2, n);
      Host.run(1);
      // After the cooldown a collider from no car sends nothing, while a wheel sends the event a
      // second time.
      an.gameObject.sendMessage("OnTriggerEnter2D", stranger);
      Assert.Single(events, ev);
      an.gameObject.sendMessage("OnTriggerEnter2D", wheel);
      Assert.Equal(2, events.Count(x => x == ev));
    }
  }
}
