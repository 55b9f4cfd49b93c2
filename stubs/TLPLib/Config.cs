// Stand-in for the utility library's logger and JSON configuration reader.
using System;
using System.Text.Json;
using com.tinylabproductions.TLPLib.Functional;

namespace com.tinylabproductions.TLPLib.Logger {
  public static class Log {
    public static bool isInfo => true;
    public static bool isDebug => UnityEngine.Debug.isDebugBuild;
    public static void rdebug(object o) => Console.WriteLine("[debug] " + o);
    public static void info(object o) => Console.WriteLine("[info] " + o);
    public static void warn(object o) => Console.WriteLine("[warn] " + o);
    public static void error(object o) => Console.WriteLine("[error] " + o);
  }
}

namespace com.tinylabproductions.TLPLib.Configuration {
  public class Config {
    readonly JsonElement root;
    public Config(string json) : this(JsonDocument.Parse(json).RootElement) { }
    Config(JsonElement root) { this.root = root; }

    // A key may itself hold dots, so the whole path is tried as a key before it is split.
    Option<JsonElement> find(string path) {
      if (root.ValueKind != JsonValueKind.Object) return default;
      if (root.TryGetProperty(path, out var e)) return F.some(e);
      var dot = path.IndexOf('.');
      return dot > 0 && root.TryGetProperty(path.Substring(0, dot), out var sub)
        ? new Config(sub).find(path.Substring(dot + 1)) : default;
    }

    JsonElement get(string path, JsonValueKind kind) {
      var e = find(path);
      if (!e.isDefined) throw new Exception($"Config: no key '{path}'");
      if (e.get.ValueKind != kind) throw new Exception($"Config: '{path}' is {e.get.ValueKind}, not {kind}");
      return e.get;
    }

    public Config getSubConfig(string path) => new Config(get(path, JsonValueKind.Object));
    public float getFloat(string path) => get(path, JsonValueKind.Number).GetSingle();
    public Option<float> optFloat(string path) => find(path).isDefined ? F.some(getFloat(path)) : default;
  }
}
