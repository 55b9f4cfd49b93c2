/*
 * World selection tile showing a world's label, colors and lock state. setIndex gives the mask and
 * a per-button copy of the car material a stencil value equal to the index. Unlocked tiles bob
 * with a looping tween. Locked tiles run a car loop in Update: a random car from the world drives
 * across, then a wait, then repeat. tick refreshes the temporary-unlock countdown and rebuilds the
 * tile when that state changes.
 */
namespace Assets.Code
{
    using Screens;
    using Smooth.Dispose;
    using com.tinylabproductions.TLPLib.Components;
    using com.tinylabproductions.TLPLib.Data;
    using com.tinylabproductions.TLPLib.Extensions;
    using com.tinylabproductions.TLPLib.Functional;
    using com.tinylabproductions.TLPLib.Logger;
    using com.tinylabproductions.TLPLib.Reactive;
    using com.tinylabproductions.TLPLib.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityF = UnityEngine.Object;
    using DG.Tweening;
    using Models;
    using static com.tinylabproductions.TLPLib.Functional.F;

    public class WorldButton : MonoBehaviour {
        [SerializeField] private Text label = null;
        [SerializeField] private Text unlockLabel = null;
        [SerializeField] private Image background = null;

        [SerializeField] private Image lockImage = null;
        [SerializeField] private GameObject effects = null;

        [SerializeField] private RectTransform innerElement = null;

        [SerializeField] private GameObject timer = null;
        [SerializeField] private Image clockBack = null;
        [SerializeField] private Text timeText = null;

        [SerializeField] private Renderer mask = null;
        [SerializeField] private Material carMaterial = null;

        [SerializeField] private Transform carStartPos = null, carEndPos = null;
        [SerializeField] private float carAnimationDuration = 0, carAnimationDelay = 0;

        [SerializeField] private float carScale = 15;

        public IObservable<Unit> onClick;
        private Tweener tween;
        private WorldModel world;
        private bool activeTimer;
        private int index;

        // -1 = stop, 0 - initializing car to spawn, 1 - moving, 2 - waiting
        private int animationState;
        private CarSprites car;
        private float nextStateTime, moveDuration;

        public void Awake() {
            onClick = background.gameObject.AddComponent<UIClickForwarder>().onClick;

            // Moves up 50 units over one second and back, looping forever; it starts paused and
            // plays only for unlocked worlds.
            tween = innerElement.DOLocalMoveY(50, 1).SetLoops(-1, LoopType.Yoyo).Pause();
        }

    	public void setIndex(int index) {
    	    this.index = index;
    	    mask.material.SetInt("_Stencil", index);
            // Cloned so the stencil change does not touch the shared asset or other buttons.
            carMaterial = new Material(carMaterial);
            carMaterial.SetInt("_Stencil", index);
    	}

    	public void setWorld(WorldModel world) {
    	    // Removes any car left over from the previous binding.
    	    if(car != null) UnityF.Destroy(car.gameObject);

            this.world = world;
    	    var binding = world.binding;

    		label.color = binding.worldTextColor;

			opt(label.GetComponent<Shadow>()).each(o => o.effectColor = binding.worldTextOutline);

            unlockLabel.color = binding.worldTextColor;

            opt(unlockLabel.GetComponent<Shadow>()).each(
                o => o.effectColor = binding.worldTextOutline
            );

    		label.text = binding.label;
            background.sprite = binding.worldButton;

            // A world counts as open if it is unlocked for good or for a limited time; the timer
            // shows only in the limited case.
            var isUnlocked = world.isUnlocked || world.isUnlockedTimed;

            activeTimer = world.isUnlockedTimed && !world.isUnlocked;

            effects.SetActive(!isUnlocked);

    		clockBack.color = binding.levelButtonColor;
			timeText.color = binding.worldTextColor;
			opt(timeText.GetComponent<Shadow>()).each(o => o.effectColor = binding.worldTextOutline);

			timer.SetActive(activeTimer);
			if(activeTimer) {
				tickTimer();
			}

            unlockLabel.gameObject.SetActive(!isUnlocked);
            if (isUnlocked) {
                lockImage.sprite = binding.playIcon;
                background.color = Color.white;
                // Starting at a random point keeps tiles from bobbing in step.
                tween.Goto(UnityEngine.Random.value);
                tween.Play();

                animationState = -1;
            } else {
                lockImage.sprite = binding.lockIcon;
                foreach (var image in effects.GetComponentsInChildren<Image>(true)) {
                    image.color = binding.lockColor;
                }

                // Rewind(true) puts the inner element back at its start before pausing.
                tween.Rewind(true);
                tween.Pause();

                animationState = 2;
                // Odd tiles start half a cycle late: with delay 2 and duration 4, index 1 waits 3
                // seconds, while index 0 spawns on the next frame.
                nextStateTime = Time.time + index % 2 * (carAnimationDelay + carAnimationDuration) / 2;
            }
    	}

		private void tickTimer() {
			// Seconds left until tempUnlockTime, rounded up, then split into days, hours, minutes
			// and seconds.
			int seconds = Mathf.CeilToInt((float) world.tempUnlockTime - Time.time);
			int secs = seconds % 60;

			seconds /= 60;
			int min = seconds % 60;

			seconds /= 60;
			int hrs = seconds % 24;

			seconds /= 24;
			int days = seconds;

			string result;
			// Past an hour only the largest unit shows: 90061 seconds gives "1 d", 3700 gives "1
			// h", and 125 gives "2:05".
			if(days > 0) {
				result = days + " d";
			} else if(hrs > 0) {
				result = hrs + " h";
			} else {
				result = $"{min}:{secs:D2}";
			}
			timeText.text = result;
		}

		public void tick() {
			if(world == null) return;
			if(world.isUnlocked) return;

            // Rebuilds the tile when the temporary unlock starts or ends.
            if (activeTimer != world.isUnlockedTimed)
            {
                setWorld(world);
            }

		    if (!activeTimer) return; // probably locked.
			tickTimer();
		}

        internal void Update() {
            if(animationState == -1 || world == null) return;

            if (animationState == 0) {
                // State 0 spawns a random car from the world at the start point, then switches to
                // moving.
                car = UnityF.Instantiate(world.binding.cars.random().get);

                car.transform.SetParent(mask.transform.parent);
                car.transform.position = carStartPos.position;
                car.transform.localScale = Vector3.one * carScale;
                // Puts the car on layer 5 and gives every child sprite this tile's stencil
                // material.
                car.gameObject.setLayerRecursively(5);

                var carSprites = car.GetComponentsInChildren<SpriteRenderer>();
                foreach (var carSprite in carSprites) {
                    carSprite.sharedMaterial = carMaterial;
                }

                moveDuration = carAnimationDuration;

                nextStateTime = Time.time + moveDuration;
                animationState = 1;
            } else if (animationState == 1) {
                // State 1: t runs from 0 to 1 over moveDuration, and the wheels turn a total of
                // -700 across the move.
                var startTime = nextStateTime - moveDuration;
                var t = (Time.time - startTime) / moveDuration;
                car.transform.position = Vector3.Lerp(carStartPos.position, carEndPos.position, t);
                car.rotateWheels(Time.deltaTime * -700 / moveDuration);
                if (Time.time > nextStateTime) {
                    UnityF.Destroy(car.gameObject);

                    animationState = 2;
                    // The car is destroyed, and state 2 waits carAnimationDelay before the next
                    // spawn.
                    nextStateTime = Time.time + carAnimationDelay;
                }
            } else if (animationState == 2) {
                if (Time.time > nextStateTime) {
                    animationState = 0;
                }
            }
        }
    }
}
