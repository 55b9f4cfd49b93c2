using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// A car's own engine sound on this object's AudioSource: pitch rises while accelerating, silent
  /// while sounds are off.
  /// </summary>
  public class CarAudio : MonoBehaviour {
    public float idlePitch = 0.8f, drivePitch = 1.5f, pitchChangeSpeed = 2;

    public void fixedUpdate(bool accelerating) {
      var source = GetComponent<AudioSource>();
      if (!Settings.soundsEnabled.value) {
        source.Stop();
        return;
      }
      if (!source.isPlaying) source.Play();
      source.pitch = Mathf.Lerp(
        source.pitch, accelerating ? drivePitch : idlePitch, Time.fixedDeltaTime * pitchChangeSpeed
      );
    }
  }
}
