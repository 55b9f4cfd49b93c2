// Stand-in for the Unity engine's value types, math, random numbers, enums and attributes: a plain replacement so the game's scripts run here.
using System;
using System.Linq;

namespace UnityEngine {
  [Serializable] public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public Vector2 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() => this = normalized;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    public static Vector2 operator *(float f, Vector2 a) => a * f;
    public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => $"({x:F2}, {y:F2})";
  }

  [Serializable] public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) {}
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() => this = normalized;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator *(float f, Vector3 a) => a * f;
    public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
  }

  // Rotation about z only (the game is 2D).
  [Serializable] public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    /// <summary>
    /// Unlike Unity, which combines all three angles, this stub ignores x and y and builds a
    /// rotation about z only.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) {
      var h = z * Mathf.Deg2Rad / 2;
      return new Quaternion(0, 0, MathF.Sin(h), MathF.Cos(h));
    }
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
    float angle => 2 * MathF.Atan2(z, w) * Mathf.Rad2Deg;
    public Vector3 eulerAngles => new Vector3(0, 0, norm(angle));
    public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(0, 0, a.angle + b.angle);
    public static Vector3 operator *(Quaternion q, Vector3 v) => rotate(q.angle, v);
    internal static float norm(float a) { a %= 360; if (a < 0) a += 360; return a >= 360 ? 0 : a; }
    internal static Vector3 rotate(float degrees, Vector3 v) {
      var r = degrees * Mathf.Deg2Rad;
      float c = MathF.Cos(r), s = MathF.Sin(r);
      return new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
    }
  }

  [Serializable] public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color clear => new Color(0, 0, 0, 0);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
  }

  [Serializable] public struct LayerMask {
    public int value;
    public static implicit operator int(LayerMask m) => m.value;
    public static implicit operator LayerMask(int v) => new LayerMask { value = v };
  }

  public static class Mathf {
    public const float PI = MathF.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    /// <summary>
    /// Halves round away from zero here (2.5 gives 3), unlike Unity, which returns the even integer
    /// (2.5 gives 2).
    /// </summary>
    public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.AwayFromZero);
    public static float Abs(float f) => Math.Abs(f);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static bool Approximately(float a, float b) =>
      Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1e-44f);

    // Gradient noise on a fixed permutation: smooth, repeatable, in 0..1.
    static readonly int[] perm = shuffled();
    static int[] shuffled() {
      var r = new System.Random(7);
      var a = Enumerable.Range(0, 256).OrderBy(_ => r.Next()).ToArray();
      return a.Concat(a).ToArray();
    }
    static float fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
    static float grad(int h, float x, float y) => ((h & 1) == 0 ? x : -x) + ((h & 2) == 0 ? y : -y);
    static float mix(float a, float b, float t) => a + (b - a) * t;
    /// <summary>
    /// This stub uses its own permutation shuffled with a fixed seed, so its values differ from
    /// Unity's noise for the same x and y, and it clamps the result into 0..1, whereas Unity's may
    /// fall slightly outside.
    /// </summary>
    public static float PerlinNoise(float x, float y) {
      float fx = MathF.Floor(x), fy = MathF.Floor(y), xf = x - fx, yf = y - fy, u = fade(xf), v = fade(yf);
      int xi = (int)fx & 255, yi = (int)fy & 255, a = perm[xi] + yi, b = perm[xi + 1] + yi;
      var n = mix(mix(grad(perm[a], xf, yf), grad(perm[b], xf - 1, yf), u),
                  mix(grad(perm[a + 1], xf, yf - 1), grad(perm[b + 1], xf - 1, yf - 1), u), v);
      return Clamp01((n + 1) / 2);
    }
  }

  public static class Random {
    static System.Random rng = new System.Random();
    public static void InitState(int seed) => rng = new System.Random(seed);
    /// <summary>
    /// NextDouble never returns 1, so this stub's value lies in [0, 1), unlike Unity's, which
    /// includes 1.0. Range(float) inherits this and never reaches max.
    /// </summary>
    public static float value => (float)rng.NextDouble();
    public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    public static float Range(float min, float max) => min + (max - min) * value;
    public static Vector3 onUnitSphere {
      get {
        float z = Range(-1f, 1f), t = Range(0f, 2 * MathF.PI), r = MathF.Sqrt(1 - z * z);
        return new Vector3(r * MathF.Cos(t), r * MathF.Sin(t), z);
      }
    }
  }

  /// <summary>
  /// These members take the default values 0, 1, 2 and so on, unlike Unity, where for example Space
  /// is 32 and A is 97, so casts to int differ.
  /// </summary>
  public enum KeyCode {
    None, Escape, Space, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, JoystickButton0, JoystickButton1
  }

  public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer }

  public enum TransparencySortMode { Default, Perspective, Orthographic }

  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
  [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) {} }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute {}
}
