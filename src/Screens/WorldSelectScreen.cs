/*
 * Builds one button per world by cloning a template button into a grid, then hides the template.
 * Each button is re-bound to its world by refresh, which runs after init and whenever the screen
 * is enabled. A button click pushes that button's world on worldClick. tick forwards only to
 * active buttons. init must run first, since it fills both buttons and worlds.
 */
using System.Collections.Generic;
using Assets.Code.Models;
using Smooth.Pools;
using TLPLib.TLPUtils;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using Smooth.Algebraics;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens {
  public class WorldSelectScreen : Screen {
    [SerializeField] private GameObject grid = null;
    [SerializeField] private WorldButton button = null;
    private readonly List<WorldButton> buttons = new List<WorldButton>();
    readonly Subject<WorldModel> _worldClick = new Subject<WorldModel>();
    public Observable<WorldModel> worldClick { get { return _worldClick; } }

    public UIClickForwarder buyAll;

    public void init(WorldModel[] worlds) {
      this.worlds = worlds;
      for(int i = 0; i < worlds.Length; i++) {
        var world = Instantiate(button);
        world.transform.SetParent(grid.transform, false);
        world.gameObject.SetActive(true);
        // The for variable is shared across iterations, so without this copy every click handler
        // would see worlds.Length.
        var number = i;
        world.onClick.subscribe(_ => worldClicked(number));
        world.setIndex(i + 1);
        buttons.Add(world);
      }
      // The template is hidden only after cloning, so the clones start active.
      button.gameObject.SetActive(false);
      refresh();
    }

    void OnEnable() {
      refresh();
    }

    void worldClicked(int number) {
      _worldClick.push(worlds[number]);
    }

    public void refresh() {
      for(int i = 0; i < buttons.Count; i++) {
        buttons[i].gameObject.SetActive(true);
        buttons[i].setWorld(worlds[i]);
      }
    }

    public override void tick() {
      for(int i = 0; i < buttons.Count; i++) {
        if (buttons[i].gameObject.activeSelf) {
          buttons[i].tick();
        }
      }
    }

    [SerializeField]
    private ScrollRect scrollRect;
    private WorldModel[] worlds;
  }
}
