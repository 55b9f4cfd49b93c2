/*
 * On awake, moves the main camera to z -20 and keeps the terrain path's material in step with the
 * selected world, unsubscribing on destroy.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code {
  public class Empty : MonoBehaviour {
    [SerializeField] Ferr2DT_PathTerrain path = null;

    ISubscription sub;

    void Awake() {
      var cam = Camera.main;
      cam.transform.localPosition = new Vector3(0,0,-20);
      var main = FindObjectOfType<Main>();
      sub = main.selectedWorld.subscribe((WorldModel w) => {
        path.TerrainMaterial = w.binding.terrain;
      });
    }

    void OnDestroy() { sub.unsubscribe(); }
  }
}
