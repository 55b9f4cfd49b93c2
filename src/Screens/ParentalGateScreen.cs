/*
 * Shows a multiplication question over a grid of six numbered buttons and runs a stored action
 * only when a button showing the product is clicked. afterAwake clones the template button six
 * times into the grid and subscribes each clone to clicked. firstInit must store the
 * ScreenController before any click arrives, because clicked reads it straight away. init stores
 * the success action and draws a new question. Both a right and a wrong answer log an analytics
 * event and go back, and only a right one then runs the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.tinylabproductions.TLPLib.Components.DOTween;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using com.tinylabproductions.TLPGame;
using com.tinylabproductions.TLPLib.Android;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens
{
    public class ParentalGateScreen : Screen {
        [SerializeField] private GameObject grid;
        [SerializeField] private ParentalButton button;
        [SerializeField] private Text questionText;

        private List<ParentalButton> buttons = new List<ParentalButton>();
        private Action onSuccess;
        private int answer;
        private ScreenController sc;

        public override void afterAwake() {
            for (int i = 0; i < 6; i++) {
                var newButton = Instantiate(button);
                newButton.transform.SetParent(grid.transform, false);
                newButton.gameObject.SetActive(true);
                newButton.onClick.subscribe(clicked);
                buttons.Add(newButton);
            }
            // The template is hidden after cloning, so only the six clones show in the grid.
            button.gameObject.SetActive(false);
        }

        void clicked(int number) {
            // Clicks are ignored unless this screen is the controller's active screen.
            if (sc.active.value != this) return;

            if (number == answer) {
                TLPGame.instance.analytics.Event("Parental Gate", "Success");
                // The gate is left first and the success action runs afterwards.
                sc.back();
                onSuccess();
            } else {
                TLPGame.instance.analytics.Event("Parental Gate", "Failed");
                Dialog.createShortInfo("Wrong answer", 200f);
                sc.back();
            }
        }

        public void firstInit(ScreenController sc) { this.sc = sc; }

        public ParentalGateScreen init(Action onSuccess) {
            this.onSuccess = onSuccess;
            randomQuestion();
            return this;
        }

        void randomQuestion() {
            // Unity's integer Random.Range excludes its upper bound, so num1 is 5 to 9 and the
            // answer is 25 to 45 in steps of 5; for example 7 gives "7 x 5 = ?" and an answer of
            // 35.
            var num1 = Random.Range(5, 10);
            var num2 = 5;
            answer = num1 * num2;
            questionText.text = num1 + " x " + num2 + " = ?";

            int answerIndex = Random.Range(0, buttons.Count);
            for (int i = 0; i < buttons.Count; i++) {
                // Decoys are drawn from 10 to 99 without checking them against the answer, so a
                // decoy can match it, and any button showing the answer counts as correct.
                var current = Random.Range(10, 100);
                if (i == answerIndex) current = answer;
                buttons[i].init(current);
            }
        }
    }
}
