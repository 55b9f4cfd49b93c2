/*
 * Level scene startup. When no Main object exists, it loads the Main scene additively and arranges
 * for Main to enter test mode. It then moves default-layer terrains to layer 18, strips x and y
 * rotation from terrains that create colliders, and runs the static onLoad callback.
 */
using Assets.Code.Models;
using Assets.Code.Screens;
using com.tinylabproductions.TLPLib.Logger;
using UnityEngine;

namespace Assets.Code {
  public class Level : MonoBehaviour {
    public float bottomLineZ = 0;
    public bool useFinishDelay = false;
    public float finishDelaySeconds = 0.5f;

    public static System.Action onLoad;

    internal void Start() {
      var main = FindObjectOfType<Main>();
      if (main == null) {
        testMode();
      }

      var terrainArr = FindObjectsOfType<Ferr2DT_PathTerrain>();

      foreach (var terrain in terrainArr) {
        if (terrain.gameObject.layer == 0) terrain.gameObject.layer = 18;

        if (terrain.createCollider) {
          var thisLocalRotation = terrain.transform.localRotation.eulerAngles;

          // Collider terrains keep only their z rotation: (10, 0, 30) becomes (0, 0, 30).
          if (thisLocalRotation.x != 0 || thisLocalRotation.y != 0) {
            if (Log.isInfo) Log.info($"Bad terrain rotation: {terrain.name}, x={thisLocalRotation.x} y={thisLocalRotation.y}");
            terrain.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, thisLocalRotation.z));
          }
        }
      }

      if (onLoad != null) {
        onLoad();
        // Cleared after running, so the callback fires for one level load only.
        onLoad = null;
      }
    }

    void testMode() {
      Main.onLoad = () => {
        Main main = FindObjectOfType<Main>();
        main.testMode();
      };
      Application.LoadLevelAdditive("Main");
    }
  }
}
