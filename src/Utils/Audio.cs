/*
 * Serializable clip holders; AudioWithFade is the type that AudioBinding accepts for fade-in
 * playback.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils {
  [Serializable] public class Audio {
    public AudioClip clip;
  }

  [Serializable] public class AudioWithFade : Audio {}
}
