// Stand-in for the Unity engine's UI parts and UnityEvent: plain holders of what the game's scripts set.
using System;

namespace UnityEngine.UI {
  public class Graphic : MonoBehaviour { public Color color = Color.white; }
  public class Text : Graphic { public string text = ""; }
  public class Image : Graphic { public Sprite sprite; }
  public class RawImage : Graphic { public Texture texture; }
  public class Shadow : MonoBehaviour { public Color effectColor = new Color(0, 0, 0, 0.5f); }
  public class InputField : MonoBehaviour {
    public string text = "";
    public Graphic placeholder;
  }
  public class ScrollRect : MonoBehaviour { }
  /// <summary>
  /// Empty in this stub: Unity's Button also carries an onClick event and handles clicks, which
  /// this one does not.
  /// </summary>
  public class Button : MonoBehaviour { }
}

namespace UnityEngine.Events {
  public delegate void UnityAction();

  [Serializable]
  public class UnityEvent {
    [NonSerialized] UnityAction calls;
    public void AddListener(UnityAction call) => calls += call;
    public void RemoveAllListeners() => calls = null;
    public void Invoke() => calls?.Invoke();
  }
}
