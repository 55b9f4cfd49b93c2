// Stand-in for the Unity engine's player loop, scenes, input, time, prefs and logging: the host drives frames here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine {
  public static class Host {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Object> doomed = new List<Object>();
    internal static readonly List<(string name, bool additive)> loads = new List<(string, bool)>();
    internal static readonly List<Component> deferred = new List<Component>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    internal static int building, frameCount;
    internal static double time, unscaled, acc;

    public static event Action onReset;
    public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
    public static bool mouseButton;
    public static Vector3 mousePosition, acceleration;
    public static string prefsPath { get => PlayerPrefs.path; set => PlayerPrefs.load(value); }

    public static void registerScene(string name, Action build) => scenes[name] = build;

    public static void loadScene(string name) => load(name, false);

    static void load(string name, bool additive) {
      if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene not registered: " + name);
      if (!additive) {
        foreach (var g in objects.Where(g => g.transform.up is null && !g.keep).ToList()) kill(g);
        Application.loadedLevelName = name;
      }
      building++;
      try { build(); } finally { building--; }
      var l = deferred.ToList();
      deferred.Clear();
      foreach (var c in l) {
        c.queued = false;
        if (!c.destroyed && c.go.activeInHierarchy) c.wake();
      }
    }

    public static void run(float seconds) {
      for (var i = (int)Math.Round(seconds * 60); i > 0; i--) frame();
    }

    public static void frame() {
      frameCount++;
      var dt = Time.timeScale / 60.0;
      Time.deltaTime = (float)dt;
      time += dt;
      unscaled += 1 / 60.0;
      Input.next();
      Debug.lines.Clear();
      if (Application.isPlaying) {
        for (acc += dt; acc >= Time.fixedDeltaTime - 1e-6; acc -= Time.fixedDeltaTime) {
          each("Start", true);
          each("FixedUpdate", false);
          Physics2D.simulate(Time.fixedDeltaTime);
        }
      }
      each("Start", true);
      each("Update", false);
      if (Application.isPlaying) {
        foreach (var c in coroutines.ToList()) {
          if (!c.done && (!c.owner || !c.owner.go.activeInHierarchy)) c.done = true;
          if (!c.done && frameCount >= c.frame && time >= c.wakeAt) c.step();
        }
        coroutines.RemoveAll(c => c.done);
      }
      while (doomed.Count > 0) {
        var l = doomed.ToList();
        doomed.Clear();
        foreach (var o in l) kill(o);
      }
      while (loads.Count > 0) {
        var (n, add) = loads[0];
        loads.RemoveAt(0);
        load(n, add);
      }
    }

    static void each(string m, bool start) {
      var l = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps)
        .Where(c => c.live && (!start || !c.started) && (Application.isPlaying || c.GetType().IsDefined(typeof(ExecuteInEditMode), true)))
        .ToList();
      foreach (var c in l) {
        if (!c.live || c.destroyed) continue;
        if (start) {
          if (c.started) continue;
          c.started = true;
        }
        Object.call(c, m);
      }
    }

    internal static void kill(Object o) {
      if (o.destroyed) return;
      if (o is GameObject g) {
        g.sleepAll();
        g.transform.up?.kids.Remove(g.transform);
        g.bury();
      } else if (o is Component c) {
        if (c is Transform) return;
        c.sleep();
        if (c.awoken) Object.call(c, "OnDestroy");
        c.go.comps.Remove(c);
        c.destroyed = true;
      } else o.destroyed = true;
    }

    public static void reset() {
      foreach (var g in objects) {
        g.destroyed = true;
        foreach (var c in g.comps) c.destroyed = true;
      }
      objects.Clear(); doomed.Clear(); loads.Clear(); deferred.Clear(); coroutines.Clear(); scenes.Clear();
      building = frameCount = 0;
      time = unscaled = acc = 0;
      (Time.deltaTime, Time.timeScale, Time.fixedDeltaTime) = (0, 1, 0.02f);
      keys.Clear();
      Input.next();
      (mouseButton, mousePosition, acceleration) = (false, Vector3.zero, Vector3.zero);
      PlayerPrefs.load(null);
      (Application.isPlaying, Application.platform, Application.loadedLevelName) = (true, RuntimePlatform.LinuxPlayer, "");
      Debug.isDebugBuild = false;
      Debug.lines.Clear();
      onReset?.Invoke();
    }

    public static void pointerDown(GameObject g) => point<IPointerDownHandler>(g, h => h.OnPointerDown(new PointerEventData()));
    public static void pointerUp(GameObject g) => point<IPointerUpHandler>(g, h => h.OnPointerUp(new PointerEventData()));
    public static void click(GameObject g) => point<IPointerClickHandler>(g, h => h.OnPointerClick(new PointerEventData()));

    // The handlers on the object, else on its nearest parent that has one (active and enabled only).
    static void point<T>(GameObject g, Action<T> send) {
      if (!g.activeInHierarchy) return;
      for (var t = g.transform; t is object; t = t.up) {
        var hs = t.go.comps.Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
        if (hs.Count == 0) continue;
        foreach (var h in hs) {
          try { send(h); } catch (Exception e) { Debug.LogError(e); }
        }
        return;
      }
    }
  }

  public static class Time {
    public static float time => (float)Host.time;
    public static float unscaledTime => (float)Host.unscaled;
    /// <summary>
    /// Host.frame sets this to timeScale / 60, so every frame counts as 1/60 s rather than Unity's
    /// measured frame time; at timeScale 0.5 it is about 0.0083.
    /// </summary>
    public static float deltaTime { get; internal set; }
    public static float timeScale = 1;
    public static float fixedDeltaTime = 0.02f;
  }

  public static class Input {
    static HashSet<KeyCode> prev = new HashSet<KeyCode>(), down = prev, released = prev;
    internal static void next() {
      down = new HashSet<KeyCode>(Host.keys.Except(prev));
      released = new HashSet<KeyCode>(prev.Except(Host.keys));
      prev = new HashSet<KeyCode>(Host.keys);
    }
    public static bool GetKey(KeyCode k) => Host.keys.Contains(k);
    public static bool GetKeyDown(KeyCode k) => down.Contains(k);
    public static bool GetKeyUp(KeyCode k) => released.Contains(k);
    /// <summary>
    /// Only the left button (0) is ever reported pressed; Unity tracks the other buttons as well.
    /// </summary>
    public static bool GetMouseButton(int button) => button == 0 && Host.mouseButton;
    public static Vector3 mousePosition => Host.mousePosition;
    public static Vector3 acceleration => Host.acceleration;
  }

  public static class Screen {
    /// <summary>
    /// Fixed at 1920 by 1080, unlike Unity, which reports the real screen or window size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
  }

  public static class Application {
    /// <summary>
    /// Always false here, even where Unity would report running in the editor.
    /// </summary>
    public static bool isEditor => false;
    public static bool isPlaying = true;
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static string loadedLevelName { get; internal set; } = "";
    public static void LoadLevelAdditive(string name) => Host.loads.Add((name, true));
  }

  public static class Debug {
    public static bool isDebugBuild;
    public static readonly List<(Vector3 from, Vector3 to)> lines = new List<(Vector3, Vector3)>();
    /// <summary>
    /// Log, LogWarning and LogError print to standard output, and DrawLine draws nothing, only
    /// recording the line in lines until the next frame clears it.
    /// </summary>
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void DrawLine(Vector3 start, Vector3 end) => lines.Add((start, end));
  }

  // Kept in a text file at Host.prefsPath, one entry a line: type, key, value (escaped).
  public static class PlayerPrefs {
    static readonly Dictionary<string, object> values = new Dictionary<string, object>();
    internal static string path;

    internal static void load(string file) {
      path = file;
      values.Clear();
      if (file == null || !File.Exists(file)) return;
      foreach (var l in File.ReadAllLines(file)) {
        var p = l.Split(' ');
        values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(p[2]) : Uri.UnescapeDataString(p[2]);
      }
    }

    public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static bool HasKey(string key) => values.ContainsKey(key);
    /// <summary>
    /// Each Set and DeleteAll writes the whole file at once, where Unity keeps changes in memory
    /// until Save or quit.
    /// </summary>
    public static void SetInt(string key, int value) { values[key] = value; Save(); }
    public static void SetString(string key, string value) { values[key] = value; Save(); }
    public static void DeleteAll() { values.Clear(); Save(); }
    public static void Save() {
      if (path != null) File.WriteAllLines(path, values.Select(e =>
        (e.Value is int ? "i " : "s ") + Uri.EscapeDataString(e.Key) + " " + Uri.EscapeDataString(e.Value.ToString())));
    }
  }
}

namespace UnityEngine.SceneManagement {
  public static class SceneManager {
    public static void LoadScene(string sceneName) => Host.loads.Add((sceneName, false));
  }
}

namespace UnityEngine.EventSystems {
  public class PointerEventData {}
  public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
