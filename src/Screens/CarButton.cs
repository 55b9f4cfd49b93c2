/*
 * Shows a car's body sprite on a UI button whose onClick reports clicks. init puts the button
 * under a parent, keeping its local layout rather than its world position, and activates it.
 */
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class CarButton : MonoBehaviour {
    [SerializeField] Image image = null;

    public IObservable<Unit> onClick => gameObject.uiClick();

    public void init(Transform parent) {
      transform.SetParent(parent, false);
      gameObject.SetActive(true);
    }

    public void setCar(CarSprites car) { image.sprite = car.bodySprite.sprite; }
  }
}
