using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Firefighters {
  /// <summary>
  /// Water cannon on the fire truck; its trigger collider finds objects tagged "fire", and while
  /// on it splashes the first of them every splashInterval seconds.
  /// </summary>
  public class FirefighterCannon : MonoBehaviour {
    [SerializeField] ParticleSystem water = null;
    [SerializeField] float splashInterval = 0.2f, splashStrength = 1;

    readonly List<GameObject> fires = new List<GameObject>();
    bool on;
    float nextSplash;

    public GameObject activeTarget => fires.Find(f => f);

    public void init(Rigidbody2D truckBody) { enableCannon(false); }

    public void enableCannon(bool enable) {
      on = enable;
      if (enable) water.Play(); else water.Stop();
    }

    void OnTriggerEnter2D(Collider2D collider) {
      if (collider.CompareTag("fire")) fires.Add(collider.gameObject);
    }

    void OnTriggerExit2D(Collider2D collider) { fires.Remove(collider.gameObject); }

    void Update() {
      var target = activeTarget;
      if (!on || !target || Time.time < nextSplash) return;
      nextSplash = Time.time + splashInterval;
      WaterSplash.splash(target.transform.position, splashStrength, 1);
    }
  }
}
