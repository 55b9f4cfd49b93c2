using System.Collections.Generic;
using com.tinylabproductions.TLPGame;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code.Screens {
  /// <summary>
  /// Shows one screen at a time and keeps the screens left in a history for back.
  /// </summary>
  public class ScreenController {
    public readonly RxRef<Screen> active = new RxRef<Screen>(null);
    readonly Stack<Screen> history = new Stack<Screen>();

    public void show(Screen screen) { show(screen, true); }

    /// <summary>
    /// Does nothing when the history is empty.
    /// </summary>
    public void back() { if (history.Count > 0) show(history.Pop(), false); }

    void show(Screen screen, bool record) {
      var left = active.value;
      if (left) {
        left.disable();
        left.gameObject.SetActive(false);
        if (record && left.recordInHistory) history.Push(left);
      }
      screen.gameObject.SetActive(true);
      active.value = screen;
      TLPGame.instance.analytics.Event("Screen", (screen.GetType().Name + " " + screen.nameSuffix).Trim());
    }
  }
}
