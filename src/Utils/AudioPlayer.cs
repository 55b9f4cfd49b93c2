/*
 * Plays audio through pooled copies of one binding prefab, reached through a static instance that
 * init must set before either static play is called. Each copy gets a release callback that
 * returns it to this same pool.
 */
using Smooth.Pools;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using UnityEngine;
using static Assets.Code.Settings;

namespace Assets.Code.Utils {
  public class AudioPlayer {
    private static AudioPlayer instance;
    private Pool<AudioBinding> pool;

    public static void init(AudioPlayer player) { instance = player; }

    public static void play(Audio audio) { instance.playAudio(audio); }
    public static void play(AudioWithFade audio, float duration) { instance.playAudio(audio, duration); }

    public AudioPlayer(AudioBinding binding) {
      // The factory reads the pool field only when it runs, after the constructor has assigned it.
      pool = new Pool<AudioBinding>(
        () => Object.Instantiate(binding).tap(a => a.release = pool.Release),
        a => a.reset()
      );
    }

    public void playAudio(Audio audio) {
      // Only this overload checks the sound setting.
      if (!soundsEnabled.value) return;
      if (audio.clip != null) pool.Borrow().play(audio);
    }
    public void playAudio(AudioWithFade audio, float duration) {
      if (audio.clip != null) pool.Borrow().play(audio, duration);
    }
  }
}
