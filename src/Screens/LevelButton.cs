/*
 * Styles a level-select button from its world's binding. init writes the number once, and setWorld
 * recolours the image, label, outline and lock icon, showing the lock only when the world reports
 * the level as not playable.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  /// <summary>
  /// A numbered level button, locked past the world's progress.
  /// </summary>
  public class LevelButton : MonoBehaviour {
    [SerializeField] Image image = null, lockImage = null;
    [SerializeField] Text label = null;

    public IObservable<Unit> onClick => gameObject.uiClick();

    public void init(int number) { label.text = number.ToString(); }

    public void setWorld(WorldModel world, int level) {
      var binding = world.binding;
      image.sprite = binding.levelButtonImage;
      image.color = binding.levelButtonColor;
      label.color = binding.LBTextColor;
      // The outline colour is set only when the label carries a Shadow component; without one this
      // step does nothing.
      F.opt(label.GetComponent<Shadow>()).each(s => s.effectColor = binding.levelButtonOutlineColor);
      // A Unity object reference tests false when it is unassigned, so a missing level-select lock
      // icon falls back to the general one.
      lockImage.sprite = binding.lockIconLevelSelect ? binding.lockIconLevelSelect : binding.lockIcon;
      lockImage.color = binding.lockColor;
      lockImage.gameObject.SetActive(!world.canPlayLevel(level));
    }
  }
}
