using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using com.tinylabproductions.TLPLib.Components;

namespace Assets.Code {
  public class GiftizButton : MonoBehaviour {
    public UIClickForwarder button;
    public Image image;
    public Sprite logoNaked;
    public Sprite logoBadge;
    public Sprite logoWarning;

    // we hide button because of the bug different versions of Unity and Giftiz
    internal void Awake() {
      image.enabled = false;
      button.enabled = false;
    }
  }
}
