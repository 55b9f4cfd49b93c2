using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  /// <summary>
  /// Base of every screen. Screens start inactive; Main calls setup once before the first show.
  /// </summary>
  public class Screen : MonoBehaviour {
    protected RxRef<WorldModel> selectedWorld;

    /// <summary>
    /// Follows the screen's name in its screen-view analytics event.
    /// </summary>
    public string nameSuffix { get; protected set; } = "";

    public virtual bool recordInHistory => true;
    public virtual bool useBackground => true;

    void Awake() { afterAwake(); }

    public virtual void afterAwake() {}

    protected virtual void init() {}

    /// <summary>
    /// Called once a second while this screen is active.
    /// </summary>
    public virtual void tick() {}

    /// <summary>
    /// Called when the screen is left.
    /// </summary>
    public virtual void disable() {}

    /// <summary>
    /// Activates the screen once so Awake runs, then runs init and hides it again.
    /// </summary>
    internal void setup(RxRef<WorldModel> selectedWorld) {
      this.selectedWorld = selectedWorld;
      gameObject.SetActive(true);
      init();
      gameObject.SetActive(false);
    }

    protected void textOutlines(IObservable<WorldModel> world) {
      world.subscribe(w => {
        foreach (var shadow in GetComponentsInChildren<Shadow>(true)) shadow.effectColor = w.binding.worldTextOutline;
      });
    }
  }
}
