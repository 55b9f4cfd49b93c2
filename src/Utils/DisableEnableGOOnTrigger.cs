/*
 * Activates or deactivates a chosen GameObject, per the enable flag, when an object on layer 8 or
 * 9 enters the trigger. With nothing assigned, it logs and removes itself in Start.
 */
using com.tinylabproductions.TLPLib.Logger;
using UnityEngine;

namespace Assets.Code.Utils {
  public class DisableEnableGOOnTrigger : MonoBehaviour {
    public GameObject go;
    public bool enable = false;

    void Start () {
      if (go == null) {
        if (Log.isInfo) Log.info("GameObject not assigned: " + name);
        Destroy(this);
      }
    }

    void OnTriggerEnter2D(Collider2D collision) {
      if (collision.gameObject == null) return;
      if (collision.gameObject.layer == 9 || collision.gameObject.layer == 8) {
        if (go != null) go.SetActive(enable);
      }
    }
  }
}
