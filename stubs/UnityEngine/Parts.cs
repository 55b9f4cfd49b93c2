// Stand-in for the Unity engine's camera, particles, audio, sprites, renderers and materials: plain parts so the game's scripts run here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Camera : Behaviour {
    public TransparencySortMode transparencySortMode;
    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
  }

  public class ParticleSystem : Component {
    public bool enableEmission = true;
    public float emissionRate = 10;
    [NonSerialized] public bool isPlaying = true;
    [NonSerialized] public int emitted;
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
    /// <summary>
    /// Particles here are only counted, never simulated; Play, Stop and Emit change just these
    /// fields.
    /// </summary>
    public void Emit(int count) => emitted += count;
  }

  public class AudioClip : Object {
    public float length;
    public AudioClip(string name, float length) { this.name = name; this.length = length; }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public float pitch = 1, volume = 1;
    public bool loop;
    [NonSerialized] bool playing;
    [NonSerialized] float start;
    float elapsed => Time.time - start;
    /// <summary>
    /// No sound plays; playing is judged from Time.time since Play against clip.length.
    /// </summary>
    public bool isPlaying => playing && clip != null && (loop || elapsed < clip.length);
    public float time {
      get => !isPlaying ? 0 : loop && clip.length > 0 ? elapsed % clip.length : elapsed;
      set => start = Time.time - value;
    }
    public void Play() { playing = true; start = Time.time; }
    public void Stop() => playing = false;
  }

  public class Sprite : Object {
    public Sprite(string name) { this.name = name; }
  }

  public class Texture : Object { }

  public class Material : Object {
    [NonSerialized] Dictionary<string, int> ints = new();
    public Material(string name) { this.name = name; }
    public Material(Material m) { name = m.name; ints = new(m.ints); }
    public void SetInt(string key, int value) => ints[key] = value;
    public int GetInt(string key) => ints.TryGetValue(key, out var v) ? v : 0;
  }

  public class Renderer : Component {
    public Material sharedMaterial;
    [NonSerialized] Material own;
    // The first read gives this renderer its own copy, as the engine does.
    public Material material {
      get => own != null && ReferenceEquals(own, sharedMaterial) ? own
        : own = sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material("Default");
      set => own = sharedMaterial = value;
    }
  }

  public class SpriteRenderer : Renderer {
    public Sprite sprite;
    public Color color = Color.white;
  }
}
