// Stand-in for the Unity engine's objects, components, transforms and their lifecycle: a plain replacement so the game's scripts run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    [NonSerialized] string _name;
    [NonSerialized] internal bool destroyed, doomed;
    public virtual string name { get => _name; set => _name = value; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object o) => o is Object x ? this == x : o == null && dead(this);
    public override int GetHashCode() => base.GetHashCode();
    static bool dead(Object o) => o is null || o.destroyed;
    public static implicit operator bool(Object o) => !dead(o);
    public static bool operator ==(Object a, Object b) => a is null || b is null ? dead(a) && dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object o) {
      if (dead(o) || o.doomed) return;
      o.doomed = true;
      Host.doomed.Add(o);
    }

    /// <summary>
    /// Unlike Unity, which keeps only root objects and warns for a child, this marks the whole tree
    /// of the object's root as kept.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) => (o as GameObject ?? ((Component)o).gameObject).transform.root.go.setKeep(true);

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object =>
      Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();

    public static T Instantiate<T>(T original) where T : Object => clone(original, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      clone(original, t => { t.position = position; t.rotation = rotation; });

    static T clone<T>(T original, Action<Transform> place) where T : Object {
      var src = original as GameObject ?? (original as Component)?.gameObject;
      if (src is null) return (T)original.MemberwiseClone();
      var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
      var root = copyTree(src, map);
      root.name = src.name + "(Clone)";
      foreach (var kv in map) if (kv.Key is Component c) copyFields(c, kv.Value, map);
      place?.Invoke(root.transform);
      if (root.activeSelf) root.propagate(true);
      return (T)map[original];
    }

    static GameObject copyTree(GameObject g, Dictionary<Object, Object> map) {
      var n = new GameObject(g.name, (Transform)Activator.CreateInstance(g.transform.GetType(), true)) {
        tag = g.tag, layer = g.layer, self = g.self
      };
      map[g] = n;
      map[g.transform] = n.transform;
      foreach (var c in g.comps.Skip(1)) {
        var k = (Component)Activator.CreateInstance(c.GetType(), true);
        k.go = n;
        n.comps.Add(k);
        map[c] = k;
      }
      foreach (var t in g.transform.kids) {
        var kt = copyTree(t.go, map).transform;
        kt.up = n.transform;
        n.transform.kids.Add(kt);
      }
      return n;
    }

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

    static FieldInfo[] fields(Type type) {
      if (fieldCache.TryGetValue(type, out var r)) return r;
      var l = new List<FieldInfo>();
      for (var t = type; t != typeof(Component) && t != typeof(object); t = t.BaseType)
        l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && ser(f.FieldType)));
      return fieldCache[type] = l.ToArray();
    }

    static bool ser(Type t) {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
      if (t.IsArray) return ser(t.GetElementType());
      if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && ser(t.GetGenericArguments()[0]);
      return t.IsValueType && t.Namespace == "UnityEngine"
        || t.Assembly == typeof(Object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
    }

    static void copyFields(object from, object to, Dictionary<Object, Object> map) {
      foreach (var f in fields(from.GetType())) f.SetValue(to, copy(f.GetValue(from), map));
    }

    static object copy(object v, Dictionary<Object, Object> map) {
      switch (v) {
        case null: return null;
        case Object o: return map.TryGetValue(o, out var m) ? m : o;
        case Array a: {
          var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
          for (var i = 0; i < a.Length; i++) r.SetValue(copy(a.GetValue(i), map), i);
          return r;
        }
        case IList l: {
          var r = (IList)Activator.CreateInstance(v.GetType());
          foreach (var x in l) r.Add(copy(x, map));
          return r;
        }
      }
      var t = v.GetType();
      if (t.IsValueType || t == typeof(string)) return v;
      var n = Activator.CreateInstance(t, true);
      copyFields(v, n, map);
      return n;
    }

    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    static MethodInfo find(Type type, string m) {
      if (methods.TryGetValue((type, m), out var r)) return r;
      for (var t = type; r is null && t != typeof(Component) && t != null; t = t.BaseType)
        r = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .FirstOrDefault(i => i.Name == m && i.GetParameters().Length <= 1);
      return methods[(type, m)] = r;
    }

    // Calls a message on a component (lifecycle: no argument) and logs what it throws, as the engine does.
    internal static void call(Component c, string m, object arg = null, bool withArg = false) {
      var f = find(c.GetType(), m);
      if (f is null) return;
      var n = f.GetParameters().Length;
      if (n == 1 && !withArg) return;
      try { f.Invoke(c, n == 0 ? null : new[] { arg }); }
      catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }
  }

  public class GameObject : Object {
    [NonSerialized] internal readonly List<Component> comps = new List<Component>();
    [NonSerialized] internal bool keep, self = true;
    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object") {}
    public GameObject(string name) : this(name, new Transform()) {}
    internal GameObject(string name, Transform t) {
      this.name = name;
      t.go = this;
      comps.Add(t);
      transform = t;
      Host.objects.Add(this);
    }

    public GameObject gameObject => this;
    public Transform transform { get; private set; }
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (transform.up is null || transform.up.go.activeInHierarchy);

    public void SetActive(bool v) {
      if (v == self || destroyed) return;
      var was = activeInHierarchy;
      self = v;
      if (was != activeInHierarchy) propagate(v);
    }

    internal void propagate(bool on) {
      foreach (var c in comps.ToArray()) {
        if (c.destroyed || c.go != this) continue;
        if (on) { if (activeInHierarchy) c.wake(); }
        else if (!activeInHierarchy) { c.sleep(); (c as MonoBehaviour)?.StopAllCoroutines(); }
      }
      foreach (var k in transform.kids.ToArray()) if (k.go.self) k.go.propagate(on);
    }

    internal void setKeep(bool k) {
      keep = k;
      foreach (var t in transform.kids) t.go.setKeep(k);
    }

    internal void sleepAll() {
      foreach (var c in comps.ToArray()) c.sleep();
      foreach (var k in transform.kids.ToArray()) k.go.sleepAll();
    }

    internal void bury() {
      foreach (var k in transform.kids.ToArray()) k.go.bury();
      foreach (var c in comps.ToArray()) {
        if (c.awoken) call(c, "OnDestroy");
        c.destroyed = true;
      }
      destroyed = true;
      Host.objects.Remove(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) {
      var c = (Component)Activator.CreateInstance(type, true);
      if (c is Transform nt) {
        var o = transform;
        // Adding a Transform of another type swaps it into the first slot, carrying over the old
        // one's position, rotation, scale, parent and children, as Unity does for a RectTransform.
        if (o.GetType() == type) return o;
        (nt.go, nt.lp, nt.ang, nt.ls, nt.up, nt.kids) = (this, o.lp, o.ang, o.ls, o.up, o.kids);
        foreach (var k in nt.kids) k.up = nt;
        if (o.up is object) o.up.kids[o.up.kids.IndexOf(o)] = nt;
        comps[0] = transform = nt;
        o.destroyed = true;
        return nt;
      }
      c.go = this;
      comps.Add(c);
      if (activeInHierarchy) c.wake();
      return c;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type t) => comps.FirstOrDefault(t.IsInstanceOfType);
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      var r = new List<T>();
      collect(r, includeInactive);
      return r.ToArray();
    }
    void collect<T>(List<T> r, bool all) {
      if (!all && !activeInHierarchy) return;
      r.AddRange(comps.OfType<T>());
      foreach (var k in transform.kids) k.go.collect(r, all);
    }
    public T GetComponentInParent<T>() {
      for (var t = transform; t is object; t = t.up) {
        var c = t.go.activeInHierarchy ? t.go.GetComponent<T>() : default;
        if (c != null) return c;
      }
      return default;
    }
    public bool CompareTag(string t) => tag == t;

    public static GameObject Find(string path) {
      var s = path.Split('/');
      foreach (var g in Host.objects) {
        if (g.name != s[0] || !g.activeInHierarchy) continue;
        var t = g.transform;
        for (var i = 1; i < s.Length && t is object; i++) t = t.kids.Find(k => k.go.name == s[i] && k.go.self);
        if (t is object) return t.go;
      }
      return null;
    }

    // Calls `method` (one parameter or none) on every MonoBehaviour of this object, if it is active.
    internal void sendMessage(string method, object arg) {
      if (!activeInHierarchy) return;
      foreach (var c in comps.ToArray()) if (c is MonoBehaviour && !c.destroyed) call(c, method, arg, true);
    }
  }

  public class Component : Object {
    [NonSerialized] internal GameObject go;
    [NonSerialized] internal bool awoken, live, started, queued;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public string tag { get => go.tag; set => go.tag = value; }
    public override string name { get => go?.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    public bool CompareTag(string t) => go.tag == t;

    // Awake once, then OnEnable if enabled; deferred while a scene builder runs.
    internal void wake() {
      if (Host.building > 0) {
        if (!queued) { queued = true; Host.deferred.Add(this); }
        return;
      }
      if (!awoken) { awoken = true; call(this, "Awake"); }
      if (!live && !destroyed && (!(this is Behaviour b) || b.enabled) && go.activeInHierarchy) {
        live = true;
        call(this, "OnEnable");
      }
    }

    internal void sleep() {
      if (!live) return;
      live = false;
      call(this, "OnDisable");
    }
  }

  public class Behaviour : Component {
    [SerializeField] bool _enabled = true;
    public bool enabled {
      get => _enabled;
      set {
        if (_enabled == value) return;
        _enabled = value;
        if (!awoken || destroyed) return;
        if (!value) sleep();
        else if (go.activeInHierarchy) wake();
      }
    }
    public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;
  }

  public class MonoBehaviour : Behaviour {
    public Coroutine StartCoroutine(IEnumerator routine) {
      if (!go.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because " + go.name + " is inactive");
        return null;
      }
      var c = new Coroutine { owner = this };
      c.stack.Push(routine);
      Host.coroutines.Add(c);
      c.step();
      return c;
    }

    public void StopAllCoroutines() {
      foreach (var c in Host.coroutines) if (c.owner == this) c.done = true;
    }
  }

  public sealed class Coroutine {
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    internal int frame;
    internal double wakeAt;

    internal void step() {
      while (stack.Count > 0) {
        bool more;
        try { more = stack.Peek().MoveNext(); }
        catch (Exception e) { Debug.LogError(e); break; }
        if (!more) { stack.Pop(); continue; }
        var y = stack.Peek().Current;
        // Only a nested IEnumerator is waited on to its end here; unlike Unity, any other yielded
        // value, a Coroutine included, just resumes on the next frame, and WaitForSeconds also
        // waits for scaled time.
        if (y is IEnumerator n) { stack.Push(n); continue; }
        frame = Host.frameCount + 1;
        wakeAt = y is WaitForSeconds w ? Host.time + w.seconds : 0;
        return;
      }
      done = true;
    }
  }

  public class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public class Transform : Component {
    [SerializeField] internal Vector3 lp;
    /// <summary>
    /// Rotation is kept as one angle about z; unlike Unity's full three-axis rotation, any x and y
    /// parts of a rotation or Euler value set here are dropped.
    /// </summary>
    [SerializeField] internal float ang;
    [SerializeField] internal Vector3 ls = Vector3.one;
    internal Transform up;
    internal List<Transform> kids = new List<Transform>();

    public Transform parent { get => up; set => SetParent(value); }
    public Transform root => up is null ? this : up.root;
    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays) {
      if (ReferenceEquals(p, up)) return;
      var (pos, a, sc, was) = (position, wang, lossyScale, go.activeInHierarchy);
      up?.kids.Remove(this);
      up = p;
      if (p is object) { p.kids.Add(this); go.setKeep(p.go.keep); }
      if (worldPositionStays) {
        position = pos;
        wang = a;
        ls = p is null ? sc : div(sc, p.lossyScale);
      }
      if (was != go.activeInHierarchy) go.propagate(!was);
    }

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Vector3 position {
      get => up is null ? lp : up.TransformPoint(lp);
      set => lp = up is null ? value : up.InverseTransformPoint(value);
    }
    float wang { get => up is null ? ang : up.wang + ang; set => ang = up is null ? value : value - up.wang; }
    public Quaternion localRotation { get => Quaternion.Euler(0, 0, ang); set => ang = value.eulerAngles.z; }
    public Quaternion rotation { get => Quaternion.Euler(0, 0, wang); set => wang = value.eulerAngles.z; }
    public Vector3 localEulerAngles { get => new Vector3(0, 0, Quaternion.norm(ang)); set => ang = Quaternion.norm(value.z); }
    public Vector3 eulerAngles { get => new Vector3(0, 0, Quaternion.norm(wang)); set => wang = value.z; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 lossyScale => up is null ? ls : Vector3.Scale(up.lossyScale, ls);
    public Vector3 right => TransformDirection(Vector3.right);
    public Vector3 TransformDirection(Vector3 v) => Quaternion.rotate(wang, v);
    public Vector3 TransformPoint(Vector3 v) {
      var p = lp + Quaternion.rotate(ang, Vector3.Scale(ls, v));
      return up is null ? p : up.TransformPoint(p);
    }
    public Vector3 InverseTransformPoint(Vector3 v) => div(Quaternion.rotate(-ang, (up is null ? v : up.InverseTransformPoint(v)) - lp), ls);
    static Vector3 div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public int childCount => kids.Count;
    public Transform GetChild(int i) => kids[i];
    public Transform Find(string path) {
      var t = this;
      foreach (var s in path.Split('/')) if ((t = t.kids.Find(k => k.go.name == s)) is null) return null;
      return t;
    }
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta;
    /// <summary>
    /// Unlike Unity, anchoredPosition is just the local x and y, with anchors and pivot ignored,
    /// and sizeDelta changes nothing.
    /// </summary>
    public Vector2 anchoredPosition { get => lp; set => lp = new Vector3(value.x, value.y, lp.z); }
  }
}
