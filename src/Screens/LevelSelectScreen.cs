/*
 * Grid of levelsPerScreen buttons whose clicks push their level number on levelClick. Whenever
 * selectedWorld changes, the screen drops the earlier world's levelsCompleted subscription and
 * subscribes to the new one. That subscription redraws every button through setWorld.
 */
using System.Collections.Generic;
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens
{
    public class LevelSelectScreen : Screen {

        [SerializeField] private GameObject grid = null;
        [SerializeField] private LevelButton button = null;
        [SerializeField] private int levelsPerScreen = 9;

        private List<LevelButton> buttons = new List<LevelButton>();

        private readonly Subject<int> _levelClick = new Subject<int>();
        public Observable<int> levelClick => _levelClick;

        protected override void init() {
            for (var i = 0; i < levelsPerScreen; i++) {
                var btn = Instantiate(button);
                btn.transform.SetParent(grid.transform, false);
                btn.gameObject.SetActive(true);
                // Level numbers are one-based, so slot 0 reports level 1.
                var number = i + 1;
                btn.onClick.subscribe(_ => _levelClick.push(number));
                btn.init(i + 1);
                buttons.Add(btn);
            }
            button.gameObject.SetActive(false);

            ISubscription sub = null;
            selectedWorld.subscribe(w => {
                // Without this, earlier worlds' completion changes would keep triggering redraws.
                sub?.unsubscribe();
                // Uses selectedWorld.value, not w, so the buttons always show the currently
                // selected world.
                sub = w.levelsCompleted.subscribe(_ => initWorld(selectedWorld.value));
            });
        }

        private void initWorld(WorldModel world) {
            for (var i = 0; i < buttons.Count; i++)
                buttons[i].setWorld(world, i + 1);
        }
    }
}
