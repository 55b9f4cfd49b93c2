/*
 * Runs one level of the driving game. It spawns the chosen car in the loaded scene, turns touch,
 * key and tilt input into car physics on each fixed step, makes the camera follow and zoom with
 * speed, and reports the outcome. init stores the car prefab, sprites and world settings, clears
 * the initialized flag and calls Update, which runs initialize on that pass instead of a normal
 * frame. initialize finds the level objects by name, places the car and camera, and subscribes to
 * the car's finish and coin triggers. Losing or finishing leaves PLAYING only once, and levelEnded
 * pushes the win flag, elapsed time, coins and forward-press count to finished.
 */
using System;
using System.Linq;
using Assets.Code.GamePlugins;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPGame;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.IOC;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Code.Utils;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens
{
    public class PlayScreen : Screen {
        /// <summary>
        /// Set in afterAwake, so it refers to the most recently awakened play screen.
        /// </summary>
        public static PlayScreen instance = null;

        [SerializeField] private Image goButtonImage;
        public Camera camera;

        [NonSerialized] public BaseCar car = null;

        /// <summary>
        /// A level moves from PLAYING to LOST, or from PLAYING to FINISHED and then WON after the
        /// finish delay.
        /// </summary>
        private enum PlayState { PLAYING, FINISHED, LOST, WON }
        private PlayState state = PlayState.PLAYING;
        private int coins = 0;
        private const float
            MIN_CAMERA_Y = 4f,
            DEATH_Y = -20f;

        private float finishDelaySeconds;
        /// <summary>
        /// Tuple values are: whether the level was won, seconds since startTime, coins collected,
        /// and how many times forward went from released to pressed.
        /// </summary>
        private readonly Subject<Tpl<bool, float, int, int>> _finished = new Subject<Tpl<bool, float, int, int>>();
        public Observable<Tpl<bool, float, int, int>> finished => _finished;
        public Audio coinAudio;
        [SerializeField] private AudioSource carDriveAudio;
        [SerializeField] private AudioClip defaultCarAudio;
        [SerializeField] private float cameraShakeMagnitude = 0.2f;
        [SerializeField] private float cameraShakeThreshold = 10f;
        private float lastMoveTime = 0f;
        /// <summary>
        /// Set to 0.5 by FixedUpdate when a hit is detected and counted down by Update while the
        /// camera shakes.
        /// </summary>
        private float shakeSeconds = 0f;
        private Vector2 prevVelocity;

        private float startTime = 0;
        private bool prevGoForward;
        private int clickedGoTimes;

        private GameObject levelGO = null;
        private Level level = null;

        private bool initialized = false;

        private bool toggledGoButton = false;
        /// <summary>
        /// gotForce sets this to 5 and each fixed step decrements it. Shake detection runs only
        /// while it is negative, so the values 5 down to 0 skip six steps.
        /// </summary>
        private int pauseShake = 0;
        private bool advancedMode;
        private GameObject customUI;

        private BaseCar carPrefab;
        private CarSprites carSprites;
        private WorldBinding world;
        public Subject<Unit> onShake;
        public override bool useBackground => false;
        public override bool recordInHistory => false;

        public override void afterAwake() {
            instance = this;

            camera.transparencySortMode = TransparencySortMode.Orthographic;

            // The config values right and top are scaled by -900 to give the play button's
            // anchored position; for example right 0.1 and top 0.05 give (-90, -45). The optional
            // scale multiplies both the button and any SinusoidScale range so its pulse keeps the
            // new size. Any exception is logged as a warning, and the button keeps whatever was
            // applied before it.
            TLPGame.instance.configuration.onSuccess(config =>
                F.doTry(() => {
                    var buttonPos = config.underlying.getSubConfig("game.play-button-pos-new");
                    var pos = F.t(
                        buttonPos.getFloat("right"),
                        buttonPos.getFloat("top")
                    );
                    var go = goButtonImage.GetComponent<RectTransform>();
                    go.anchoredPosition = new Vector2(
                        -900 * pos._1,
                        -900 * pos._2
                    );
                    buttonPos.optFloat("scale").each(s => {
                        go.localScale = Vector3.one * s;
                        F.opt(goButtonImage.GetComponent<SinusoidScale>()).each(
                            c => {
                                c.from *= s;
                                c.to *= s;
                            }
                        );
                    });
                }).exception.each(ex => Log.warn(ex))
            );
        }

        /// <summary>
        /// In simple mode without a custom UI, a press anywhere drives forward. Otherwise only the
        /// right half of the screen counts, and goBackTouching claims the left half.
        /// </summary>
        private bool goForwardTouching() {
            if (!advancedMode && !customUI) return Input.GetMouseButton(0);
            return Input.GetMouseButton(0) && Input.mousePosition.x > UnityEngine.Screen.width / 2f;
        }

        private bool goBackTouching() {
            return Input.GetMouseButton(0) && Input.mousePosition.x < UnityEngine.Screen.width / 2f;
        }

        void FixedUpdate() {
            if (!initialized) return;

            var doGoForward = goForwardTouching();
            doGoForward |= Input.GetKey(KeyCode.JoystickButton0);
            doGoForward |= Input.GetKey(KeyCode.RightArrow);
            doGoForward |= Input.GetKey(KeyCode.Space);

            // In the editor, in debug builds and in the Windows player, the A key latches forward
            // on through toggledGoButton.
            if ((Application.isEditor || Debug.isDebugBuild) || Application.platform == RuntimePlatform.WindowsPlayer) {
                doGoForward |= toggledGoButton;
            }

            var doGoBack = false;
            // Tilt steers: the negated sideways device acceleration becomes the rotation input.
            var rotationY = -Input.acceleration.x;

            if (advancedMode) {
                doGoBack = goBackTouching();
                doGoBack |= Input.GetKey(KeyCode.JoystickButton1);
                doGoBack |= Input.GetKey(KeyCode.LeftArrow);
            }

            // UP
            if (advancedMode) {
                // Advanced mode rebuilds forward and back from scratch here. Forward comes only
                // from a right-half touch, the up arrow or space, back comes from a left-half
                // touch or the down arrow, and the side arrows add or remove one unit of rotation.
                doGoForward = goForwardTouching();
                doGoForward |= Input.GetKey(KeyCode.UpArrow);
                doGoForward |= Input.GetKey(KeyCode.Space);

                // DOWN
                doGoBack = goBackTouching();
                doGoBack |= Input.GetKey(KeyCode.DownArrow);

                // ROTATION
                if (Input.GetKey(KeyCode.RightArrow)) {
                    rotationY -= 1 /* Force */;
                }
                if (Input.GetKey(KeyCode.LeftArrow)) {
                    rotationY += 1 /* Force */;
                }
            }

            car.updatePhysics(doGoForward, doGoBack, rotationY);

            // Only a change from released to pressed is counted, so holding forward for many steps
            // counts as one press.
            if (prevGoForward != doGoForward) {
                prevGoForward = doGoForward;
                if (doGoForward) clickedGoTimes++;
            }

            if (car.carSprites.customAudio) {
                car.carSprites.customAudio.fixedUpdate(doGoForward);
            } else {
                var speed = car.body.velocity.magnitude;
                // With no custom audio, pitch rises with speed only while driving forward; for
                // example speed 10 gives 0.8 + 0.5 = 1.3, and releasing drops it back to 0.8.
                carDriveAudio.pitch = 0.8f + (doGoForward ? speed * .05f : 0f);
            }

            var velocity = car.body.velocity;
            // A velocity change between two fixed steps larger than the threshold (10 by default)
            // starts a 0.5 s camera shake and pushes onShake, unless gotForce paused detection.
            if (pauseShake < 0 && (prevVelocity - velocity).magnitude > cameraShakeThreshold) {
                shakeSeconds = 0.5f;
                onShake.push(new Unit());
            }
            pauseShake--;

            prevVelocity = velocity;
        }

        void Update() {
            if (!initialized) {
                initialize();
                return;
            }

            // Debug keys: holding S runs time at 5x, or at 10x if left shift is down when S is
            // pressed, and releasing S restores normal speed.
            if ((Application.isEditor || Debug.isDebugBuild) || Application.platform == RuntimePlatform.WindowsPlayer) {
                if (Input.GetKeyDown(KeyCode.A)) {
                    toggledGoButton = !toggledGoButton;
                }

                if (Input.GetKeyDown(KeyCode.S)) {
                    Time.timeScale = 5 + (Input.GetKey(KeyCode.LeftShift) ? 5 : 0);
                }
                if (Input.GetKeyUp(KeyCode.S)) {
                    Time.timeScale = 1;
                }
            }

            var carPos = this.car.body.transform.position;

            // Camera z moves by cameraSpeedZoom per unit of speed; for example an initial zoom of
            // -10, a speed zoom of 0.2 and a speed of 15 give -13.
            var newCameraZ = world.initialCameraZoom - world.cameraSpeedZoom * (this.car.body.velocity.magnitude);
            var newCameraPos = new Vector3(carPos.x, carPos.y, newCameraZ);
            // MAKE SURE CAMERA Y IS NEVER SMALLER THAN 4
            if (newCameraPos.y < MIN_CAMERA_Y + level.bottomLineZ) {
                newCameraPos.y = MIN_CAMERA_Y + level.bottomLineZ;
            }
            // The camera sits 7 units ahead of the car on x. This offset and cameraY are added
            // after the floor, so the floor applies to the car-based y.
            newCameraPos.x += 7;
            newCameraPos.y += world.cameraY;

            if (shakeSeconds > 0) {
                shakeSeconds -= Time.deltaTime;
                // The random offset lies on a sphere, so a shake also moves the camera's zoom
                // axis.
                newCameraPos += UnityEngine.Random.onUnitSphere * cameraShakeMagnitude;
            }

            var oldCameraPos = this.camera.transform.position;
            // Mathf.Lerp clamps its factor to 1, so each frame covers a share of the remaining
            // gap; a speed of 5 at 60 fps moves about 8% per frame, and a factor of 1 or more
            // snaps.
            camera.transform.position = new Vector3(
                Mathf.Lerp(oldCameraPos.x, newCameraPos.x, Time.deltaTime * world.cameraMoveChangeSpeed),
                Mathf.Lerp(oldCameraPos.y, newCameraPos.y, Time.deltaTime * world.cameraMoveChangeSpeed),
                Mathf.Lerp(oldCameraPos.z, newCameraPos.z, Time.deltaTime * world.cameraZoomChangeSpeed)
            );

            // Check for lose
            if (carPos.y < DEATH_Y + level.bottomLineZ) lose();
            // lose can be reached twice in one frame, and the state check in lose makes the repeat
            // do nothing.
            if (car.lost) {
                lose();
            }
        }

        private void initialize() {
            // The flag is set before anything else, so Update will not run this setup again until
            // init clears it.
            initialized = true;

            if (carSprites.customAudio) {
                carDriveAudio.Stop();
            } else {
                // The shared engine sound plays only when sounds are enabled and the car sprites
                // bring no custom audio.
                if (Settings.soundsEnabled.value) carDriveAudio.Play();
            }

            levelGO = GameObject.Find("Level");
            level = levelGO == null ? null : levelGO.GetComponent<Level>();
            // The level's own delay is used only when the level opts in, and 0.5 s otherwise.
            finishDelaySeconds = level != null && level.useFinishDelay ? level.finishDelaySeconds : .5f;
            var startPos = GameObject.Find("Level/Start Position");

            if (levelGO == null || startPos == null) {
                Log.error(
                    $"Can't initialize level. [scene name={Application.loadedLevelName}]" +
                    $"[levelGO={levelGO}][startPos={startPos}]");
                return;
            }

            // A new subject is made on every setup, and the plugins are initialized last, so they
            // can subscribe to this subject and reach the spawned car.
            onShake = new Subject<Unit>();
            prevGoForward = false;
            clickedGoTimes = 0;
            goButtonImage.sprite = world.playIcon;
            coins = 0;
            toggledGoButton = false;

            startTime = Time.time;
            state = PlayState.PLAYING;

            this.car = Instantiate(carPrefab);
            // The car takes the start marker's position with z replaced by world.carZ, and the
            // marker is hidden once the car is set up.
            this.car.transform.position = startPos.transform.position.with3(z: F.some(world.carZ));
            this.car.addSprites(carSprites);

            if (car.customGameUIPrefab) {
                customUI = Instantiate(car.customGameUIPrefab);
                customUI.transform.SetParent(transform, false);
                this.car.initCustomUI(customUI);
            }
            this.car.init(true);
            startPos.SetActive(false);

            camera.transform.position = startPos.transform.position.with3(z: F.some(world.initialCameraZoom));
            this.car.finishTrigger.subscribe((_) => finish());
            // Each coin hit hides the coin object, adds one to the count reported at the end, and
            // plays the coin sound.
            this.car.coinTrigger.subscribe(c => {
                c.gameObject.SetActive(false);
                this.coins++;
                AudioPlayer.play(coinAudio);
            });

            prevVelocity = Vector2.zero;

            var finishGO = GameObject.Find("Level/Finish");
            if (finishGO != null) {
                // The finish object is moved to local z 0.1, and every sprite under it is tinted
                // with the world's finish colour.
                finishGO.transform.localPosition =
                    finishGO.transform.localPosition.with3(z: new Option<float>(.1f));
                var renderers = finishGO.GetComponentsInChildren<SpriteRenderer>();
                foreach (var render in renderers) {
                    render.color = world.finishColor;
                }
            }

            // Interpolation on every 2D body in the scene smooths motion between physics steps for
            // the camera, which moves in Update.
            var rigidbodies = FindObjectsOfType<Rigidbody2D>();
            foreach (var rb in rigidbodies) {
                rb.interpolation = RigidbodyInterpolation2D.Interpolate;
            }

            var gamePlugins = world.gameObject.GetComponents<BaseGamePlugin>();
            foreach (var gamePlugin in gamePlugins) {
                gamePlugin.init(world, this);
            }
        }

        /// <summary>
        /// Destroys the car's custom UI and loads the "Empty" scene, which replaces the level
        /// scene.
        /// </summary>
        public override void disable() {
            if (customUI) {
                Destroy(customUI);
            }
            SceneManager.LoadScene("Empty");
        }

        private void lose() {
            if (state != PlayState.PLAYING) return;

            state = PlayState.LOST;
            levelEnded(false);
        }

        /// <summary>
        /// During the finish delay the state is FINISHED, so a later fall or car.lost cannot turn
        /// the finish into a loss.
        /// </summary>
        private void finish() {
            if (state != PlayState.PLAYING) return;

            state = PlayState.FINISHED;

            // Wait couple of seconds for effects
            ASync.WithDelay(finishDelaySeconds, this, () => {
                state = PlayState.WON;
                levelEnded(true);
            });
        }

        private void levelEnded(bool won) {
            // The engine sound stops before the result goes out, and the elapsed time is measured
            // from startTime.
            carDriveAudio.Stop();
            _finished.push(
                F.t(won, Time.time - startTime, coins, clickedGoTimes)
            );
        }

        public PlayScreen init(
            BaseCar carPrefab, CarSprites carSprites, WorldBinding world, string label
        ) {
            // Calling Update with the flag cleared runs initialize right away, so setup happens
            // before init returns rather than on the next frame.
            this.initialized = false;
            this.nameSuffix = label;
            this.carPrefab = carPrefab;
            this.carSprites = carSprites;
            this.world = world;
            this.advancedMode = world.advancedMode;

            Update();

            return this;
        }

        /// <summary>
        /// Pauses shake detection for the next six fixed steps, as traced at pauseShake.
        /// </summary>
        public void gotForce() {
            pauseShake = 5;
        }

        public bool shakeIsPaused() {
            return pauseShake >= 0;
        }
    }
}
