/*
 * End-of-level screen that shows a won or lost panel and counts time and score up from zero.
 * refresh picks the panel and name suffix and sets the targets. Update then raises each counter by
 * one per frame until it reaches its target. The subscriptions made in init write each new value
 * into its text.
 */
namespace Assets.Code.Screens

{
    using com.tinylabproductions.TLPLib.Components;
    using com.tinylabproductions.TLPLib.Functional;
    using com.tinylabproductions.TLPLib.Reactive;
    using UnityEngine;
    using UnityEngine.UI;

    public class LevelFinishedScreen : Screen {
        public IObservable<Unit> restartClick, nextClick;

        [SerializeField] private GameObject wonGO = null, lostGO = null;
        [SerializeField] private UIClickForwarder restart = null, restart2 = null, next = null;

        [SerializeField] private Text timeText = null, coinsText = null;

        private RxRef<int> timeCurrent = new RxRef<int>(0), scoreCurrent = new RxRef<int>(0);

        private int timeTarget, scoreTarget;

        public override bool recordInHistory => false;

        protected override void init() {
            // Either restart button emits on restartClick.
            restartClick = restart.onClick.join(restart2.onClick);
            nextClick = next.onClick;
            textOutlines(selectedWorld);

    		timeCurrent.subscribe(v => timeText.text = v + "s");
            scoreCurrent.subscribe(v => coinsText.text = v.ToString());
        }

	    public void refresh(bool won, float time, int coins) {
		    wonGO.SetActive(won);
            lostGO.SetActive(!won);

            nameSuffix = won ? "Won" : "Lost";

            timeCurrent.value = scoreCurrent.value = 0;

		    timeTarget = Mathf.FloorToInt(time);
		    // For example, 3 coins gives a score target of 3*5+20 = 35, which takes 35 frames to
		    // count up.
		    scoreTarget = coins * 5 + 20;
	    }

    	public void Update() {
		    if (timeCurrent.value < timeTarget) timeCurrent.value++;
            if (scoreCurrent.value < scoreTarget) scoreCurrent.value++;
        }
    }
}
