// Stand-in for the tweening library: linear tweens of a float, advanced every frame by a hidden driver.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
  public enum LoopType { Restart, Yoyo }

  public class Tweener {
    readonly UnityEngine.Object target;
    readonly Action<float> set;
    readonly float duration;
    float from, to, elapsed;
    int loops = 1;
    LoopType loopType;
    bool paused;
    Action onComplete;

    internal Tweener(UnityEngine.Object target, Func<float> get, Action<float> set, float to, float duration) {
      this.target = target; this.set = set; this.to = to; this.duration = duration;
      from = get();
      DOTween.add(this);
    }

    public Tweener SetLoops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
    public Tweener Pause() { paused = true; return this; }
    public Tweener Play() { paused = false; return this; }
    /// <summary>
    /// Goto here only sets the position and leaves the paused state as it was, whereas DOTween's
    /// Goto pauses the tween unless asked to play.
    /// </summary>
    public Tweener Goto(float time) { elapsed = time; apply(); return this; }
    public Tweener Rewind(bool includeDelay = true) { elapsed = 0; paused = true; set(from); return this; }
    public Tweener From() { (from, to) = (to, from); set(from); return this; }
    public Tweener OnComplete(Action action) { onComplete = action; return this; }

    // Returns true when the tween is over: finished, or its target destroyed.
    internal bool step(float dt) {
      if (target is not null && !target) return true;
      if (paused) return false;
      elapsed += dt;
      apply();
      if (loops < 0 || elapsed < duration * loops) return false;
      onComplete?.Invoke();
      return true;
    }

    /// <summary>
    /// Progress is linear in this stub, whereas DOTween eases with OutQuad by default unless
    /// another ease is set.
    /// </summary>
    void apply() {
      var e = loops < 0 ? elapsed : Math.Min(elapsed, duration * loops);
      var n = duration > 0 ? (int) (e / duration) : loops;
      var f = duration > 0 ? e / duration - n : 0;
      if (loops >= 0 && n >= loops) { n = loops - 1; f = 1; }
      if (loopType == LoopType.Yoyo && n % 2 == 1) f = 1 - f;
      set(from + (to - from) * f);
    }
  }

  public static class DOTween {
    class Driver : MonoBehaviour {
      void Update() { foreach (var t in tweens.ToArray()) if (t.step(Time.deltaTime)) tweens.Remove(t); }
    }

    static readonly List<Tweener> tweens = new List<Tweener>();
    static Driver driver;
    static DOTween() { Host.onReset += tweens.Clear; }

    internal static void add(Tweener t) {
      if (!driver) {
        var go = new GameObject("Tween driver");
        UnityEngine.Object.DontDestroyOnLoad(go);
        driver = go.AddComponent<Driver>();
      }
      tweens.Add(t);
    }

    public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
      new Tweener(null, getter, setter, endValue, duration);
  }

  public static class ShortcutExtensions {
    public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) => new Tweener(
      t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration);
  }
}
