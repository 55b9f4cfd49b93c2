/*
 * Invokes the configured UnityEvent when an object on layer 9 enters the trigger, only the first
 * time unless onlyOnce is cleared.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils {
  public class UnityEventOnTrigger : MonoBehaviour {
    public UnityEvent onTrigger;
    public bool onlyOnce = true;
    private bool triggered;

    void OnTriggerEnter2D(Collider2D collision) {
      if (onTrigger == null) return;
      if (onlyOnce && triggered) return;
      if (collision.gameObject.layer == 9) {
        triggered = true;
        onTrigger.Invoke();
      }
    }
  }
}
