/*
 * Sets a chosen behaviour's enabled flag to the configured value whenever an object on layer 8 or
 * 9 enters the trigger, with optional debug logging. Without an assigned behaviour, the component
 * logs and removes itself in Start.
 */
using com.tinylabproductions.TLPLib.Logger;
using TLPLib.TLPUtils;
using UnityEngine;

namespace Assets.Code.Utils {
  public class DisableEnableBehaviourOnTrigger : MonoBehaviour {
    public Behaviour behaviour;
    public bool enable;
    public bool logDebugStatements = false;

    void Start () {
      if (behaviour == null) {
        if (Log.isInfo) Log.info("Behaviour not assigned: " + name);
        Destroy(this);
      }
    }

    void OnTriggerEnter2D(Collider2D collision) {
      if (logDebugStatements && Log.isDebug) Log.rdebug($"{name}: TriggerEnter2D({collision}");
      // Unity's null check is also true once the behaviour has been destroyed after Start.
      if (behaviour == null) return;
      if (collision.gameObject.layer == 9 || collision.gameObject.layer == 8) {
        if (logDebugStatements && Log.isDebug) Log.rdebug($"{name}: {behaviour} enabled = {behaviour.enabled} -> {enable}");
        behaviour.enabled = enable;
      }
    }
  }
}
