// The engine's part of a session: registers the scenes, starts one, turns commands into input and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Code.Screens;
using com.tinylabproductions.TLPGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example {
  public static partial class Game {
    public const string config = "{\"game.play-button-pos-new\": {\"right\": 0.1, \"top\": 0.1, \"scale\": 1.2}}";
    public const string usage = "usage: tap N | hold N SECONDS | key KEY[+KEY...] SECONDS | touch X SECONDS | wait SECONDS | back";

    public static void setup(string prefsPath, string configJson) {
      Host.prefsPath = prefsPath;
      TLPGame.setConfigJson(configJson);
      Host.registerScene("Main", mainScene);
      Host.registerScene("Empty", emptyScene);
      foreach (var w in worlds)
        for (var n = 1; n <= 12; n++) {
          var l = n;
          Host.registerScene($"{w} Level {n}", () => levelScene(w, l));
        }
    }

    /// <summary>
    /// Loads the scene and runs a second of frames.
    /// </summary>
    public static void start(string scene) {
      Host.loadScene(scene);
      Host.run(1);
    }

    /// <summary>
    /// Runs one command line; false when it is not a command.
    /// </summary>
    public static bool command(string line) {
      var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      float num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
      GameObject button(string s) => buttons()[int.Parse(s) - 1];
      try {
        switch (a.Length == 0 ? "" : a[0]) {
          case "tap" when a.Length == 2:
            Host.click(button(a[1]));
            Host.run(1);
            return true;
          case "hold" when a.Length == 3: {
            var (b, t) = (button(a[1]), num(a[2]));
            Host.pointerDown(b);
            Host.run(t);
            Host.pointerUp(b);
            Host.frame();
            return true;
          }
          case "key" when a.Length == 3: {
            var (keys, t) = (a[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToList(), num(a[2]));
            Host.keys.UnionWith(keys);
            Host.run(t);
            Host.keys.ExceptWith(keys);
            Host.frame();
            return true;
          }
          case "touch" when a.Length == 3:
            Host.mousePosition = new Vector3(num(a[1]), UnityEngine.Screen.height / 2f, 0);
            var time = num(a[2]);
            Host.mouseButton = true;
            Host.run(time);
            Host.mouseButton = false;
            Host.frame();
            return true;
          case "wait" when a.Length == 2:
            Host.run(num(a[1]));
            return true;
          case "back" when a.Length == 1:
            Host.keys.Add(KeyCode.Escape);
            Host.frame();
            Host.keys.Remove(KeyCode.Escape);
            Host.run(0.5f);
            return true;
        }
      } catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
      return false;
    }

    static IEnumerable<Transform> tree(Transform t) => !t.gameObject.activeInHierarchy ? Enumerable.Empty<Transform>()
      : Enumerable.Range(0, t.childCount).SelectMany(i => tree(t.GetChild(i))).Prepend(t);

    static IEnumerable<Transform> all() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(tree);

    static bool visible(Text t) => t != null && t.enabled && t.text != "";

    /// <summary>
    /// Objects on screen with an enabled pointer handler, in hierarchy order; `tap N` taps the Nth.
    /// </summary>
    public static List<GameObject> buttons() => all().Select(t => t.gameObject)
      .Where(g => g.GetComponents<Behaviour>().Any(c => c.enabled && c is IPointerClickHandler or IPointerDownHandler or IPointerUpHandler))
      .ToList();

    static string label(GameObject g) {
      var texts = g.GetComponentsInChildren<Text>().Where(visible).Select(t => t.text).ToList();
      var sprites = g.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite).Select(i => i.sprite.name).Distinct().ToList();
      var s = string.Join(" / ", texts) + (sprites.Count > 0 ? $" ({string.Join(", ", sprites)})" : "");
      return s == "" ? g.name : s.Trim();
    }

    /// <summary>
    /// The active screen, the texts and numbered buttons on screen, and while playing the car.
    /// </summary>
    public static string show() {
      var sb = new StringBuilder();
      foreach (var s in Object.FindObjectsOfType<Assets.Code.Screens.Screen>())
        sb.AppendLine($"== {s.GetType().Name} {s.nameSuffix}".TrimEnd());
      var bs = buttons();
      var inButton = new HashSet<GameObject>(bs.SelectMany(b => b.GetComponentsInChildren<Transform>()).Select(t => t.gameObject));
      var texts = all().Where(t => !inButton.Contains(t.gameObject)).Select(t => t.GetComponent<Text>()).Where(visible).Select(t => t.text).ToList();
      if (texts.Count > 0) sb.AppendLine("texts: " + string.Join(" | ", texts));
      for (var i = 0; i < bs.Count; i++) sb.AppendLine($"  {i + 1}) {label(bs[i])}");
      var p = PlayScreen.instance;
      if (p && p.isActiveAndEnabled && p.car) {
        var b = p.car.body;
        var coins = typeof(PlayScreen).GetField("coins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p);
        sb.AppendLine(string.Create(CultureInfo.InvariantCulture,
          $"car: x={b.transform.position.x:F1} y={b.transform.position.y:F1} speed={b.velocity.magnitude:F1} coins={coins}"));
      }
      return sb.ToString();
    }
  }
}
