/*
 * Plays one clip at a time on its object's AudioSource, either at full volume or rising from
 * silence over a fade, and keeps the object across scene loads. Once the source stops, Update
 * passes the binding to release. reset stops playback and drops the clip.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils {
  /// <summary>
  /// On the pooled AudioSource prefab; hands itself to release when its clip has played.
  /// </summary>
  public class AudioBinding : MonoBehaviour {
    /// <summary>
    /// Must be assigned before play, because Update calls it whenever a playing binding's source
    /// has stopped.
    /// </summary>
    public Action<AudioBinding> release;
    bool playing;
    float fadeStart, fadeDuration;

    AudioSource source => GetComponent<AudioSource>();

    void Awake() { DontDestroyOnLoad(gameObject); }

    public void play(Audio audio) { begin(audio, 0); }

    public void play(AudioWithFade audio, float duration) { begin(audio, duration); }

    void begin(Audio audio, float duration) {
      fadeStart = Time.time;
      fadeDuration = duration;
      source.clip = audio.clip;
      source.volume = duration > 0 ? 0 : 1;
      source.Play();
      playing = true;
    }

    public void reset() {
      playing = false;
      source.Stop();
      source.clip = null;
    }

    void Update() {
      if (!playing) return;
      // The volume rises linearly and is clamped at 1. With a 2 second fade it is 0.5 one second
      // after begin and stays at 1 from two seconds on.
      if (fadeDuration > 0) source.volume = Mathf.Clamp01((Time.time - fadeStart) / fadeDuration);
      if (!source.isPlaying) release(this);
    }
  }
}
