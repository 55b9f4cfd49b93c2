/*
 * When an object on layer 8 or 9 enters the trigger, at most once per cooldown seconds, enables
 * every MonoBehaviour on the GameObject that holds the assigned behaviour. With none assigned, it
 * logs and removes itself in Start.
 */
using com.tinylabproductions.TLPLib.Logger;
using UnityEngine;

namespace Assets.Code.Utils {
  public class EnableOnTrigger : MonoBehaviour {
    public MonoBehaviour behaviour;
    private float lastTrigger = float.MinValue;
    public float cooldown = 1;

    void Start () {
      if (behaviour == null) {
        if (Log.isInfo) Log.info("Behaviour not assigned: " + name);
        Destroy(this);
      }
    }
    void OnTriggerEnter2D(Collider2D collision) {
      if (Time.time - lastTrigger < cooldown) return;
      if (collision.gameObject.layer == 9 || collision.gameObject.layer == 8) {
        lastTrigger = Time.time;
        // This includes the assigned behaviour itself and every sibling script on that object.
        var components = behaviour.GetComponents<MonoBehaviour>();
        foreach (var component in components) {
          component.enabled = true;
        }
      }
    }
  }
}
