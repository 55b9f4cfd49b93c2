// Stand-in for the utility library's engine helpers: extensions, pointer forwarders, values kept in PlayerPrefs.
using UnityEngine;
using UnityEngine.EventSystems;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;

namespace com.tinylabproductions.TLPLib.Extensions {
  public static class GameObjectExts {
    public static T EnsureComponent<T>(this GameObject go) where T : Component {
      var c = go.GetComponent<T>();
      return c ? c : go.AddComponent<T>();
    }
    public static T getComponentInChildren<T>(this GameObject go, bool includeInactive) =>
      go.GetComponentInChildren<T>(includeInactive);
    public static void setLayerRecursively(this GameObject go, int layer) {
      foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
    }
    public static IObservable<Unit> uiClick(this GameObject go) => go.EnsureComponent<UIClickForwarder>().onClick;
  }

  public static class ComponentExts { }

  public static class ValueExts {
    public static Vector3 with3(
      this Vector3 v, Option<float> x = default, Option<float> y = default, Option<float> z = default
    ) => new Vector3(x.getOrElse(v.x), y.getOrElse(v.y), z.getOrElse(v.z));

    // Brightness is the largest channel; the others keep their ratio to it.
    public static Color modifyBrightness(this Color c, System.Func<float, float> f) {
      var v = System.Math.Max(c.r, System.Math.Max(c.g, c.b));
      var nv = f(v);
      return v > 0 ? new Color(c.r * nv / v, c.g * nv / v, c.b * nv / v, c.a) : new Color(nv, nv, nv, c.a);
    }

    public static A tap<A>(this A a, System.Action<A> f) { f(a); return a; }

    public static Option<T> random<T>(this T[] arr) =>
      arr.Length == 0 ? default : F.some(arr[UnityEngine.Random.Range(0, arr.Length)]);
  }
}

namespace com.tinylabproductions.TLPLib.Components {
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> clicks = new Subject<Unit>();
    public IObservable<Unit> onClick => clicks;
    public void OnPointerClick(PointerEventData data) => clicks.push(F.unit);
    public void reset() => clicks.clear();
  }

  public class UIDownUpForwarder : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    readonly Subject<Unit> down = new Subject<Unit>(), up = new Subject<Unit>();
    public IObservable<Unit> onDown => down;
    public IObservable<Unit> onUp => up;
    public void OnPointerDown(PointerEventData data) => down.push(F.unit);
    public void OnPointerUp(PointerEventData data) => up.push(F.unit);
  }
}

namespace com.tinylabproductions.TLPLib.Data {
  public static class PrefValue {
    class Pref<A> : Val<A> {
      readonly System.Func<A> get;
      readonly System.Action<A> set;
      public Pref(System.Func<A> get, System.Action<A> set) { this.get = get; this.set = set; }
      public A read => get();
      public void write(A a) => set(a);
    }

    public static Val<int> integer(string key, int defaultValue) => new Pref<int>(
      () => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue, v => PlayerPrefs.SetInt(key, v));
    public static Val<bool> boolean(string key, bool defaultValue) => new Pref<bool>(
      () => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue, v => PlayerPrefs.SetInt(key, v ? 1 : 0));
    public static Val<string> str(string key, string defaultValue) => new Pref<string>(
      () => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue, v => PlayerPrefs.SetString(key, v));
  }
}
