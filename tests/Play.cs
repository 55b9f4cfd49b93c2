using System;
using System.IO;
using System.Linq;
using Assets.Code.Screens;
using com.tinylabproductions.TLPGame;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Screen = Assets.Code.Screens.Screen;

namespace Tests {
  /// <summary>
  /// Starts the game as the example does, on a fresh engine and prefs file, and drives it by taps and keys.
  /// </summary>
  public abstract class Play : IDisposable {
    protected readonly string prefs = Path.GetTempFileName();

    protected Play() { boot(); }

    public void Dispose() { Host.reset(); File.Delete(prefs); }

    protected void boot() {
      Host.reset();
      UnityEngine.Random.InitState(1);
      Game.setup(prefs, Game.config);
    }

    /// <summary>
    /// Quits and starts the game again on the same prefs file.
    /// </summary>
    protected void restart(string scene = "Main") { boot(); Game.start(scene); }

    protected static Screen active => Object.FindObjectsOfType<Screen>().Single();
    protected static T find<T>() where T : Object => Object.FindObjectOfType<T>();
    protected static string[] events => TLPGame.instance.analytics.events.ToArray();

    /// <summary>
    /// The button on screen whose own or child text or sprite name, or object name, is label.
    /// </summary>
    protected static GameObject button(string label) => Game.buttons().First(g =>
      g.name == label || g.GetComponentsInChildren<Text>().Any(t => t.text == label) ||
      g.GetComponentsInChildren<Image>().Any(i => i.sprite && i.sprite.name == label));

    protected static void tap(string label, float seconds = 1) { Host.click(button(label)); Host.run(seconds); }

    protected static void hold(KeyCode key, float seconds) {
      Host.keys.Add(key);
      Host.run(seconds);
      Host.keys.Remove(key);
      Host.frame();
    }

    /// <summary>
    /// From the first screen: the world, its first car, then the level.
    /// </summary>
    protected static PlayScreen playLevel(string world = "Farm", int level = 1, string car = null) {
      tap(world);
      if (car != null) tap(car); else Host.click(Game.buttons().First(b => b.GetComponent<CarButton>()));
      Host.run(1);
      tap(level.ToString());
      return PlayScreen.instance;
    }
  }
}
