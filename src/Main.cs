using System;
using System.Linq;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Utils;
using com.tinylabproductions.TLPGame;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Screen = Assets.Code.Screens.Screen;

namespace Assets.Code {
  /// <summary>
  /// The game's start: creates the game's classes, wakes the screens and joins their events.
  /// </summary>
  public class Main : MonoBehaviour {
    public WorldSelectScreen worldSelect;
    public WorldUnlockScreen worldUnlock;
    public NoAdsScreen noAds;
    public ParentalGateScreen parentalGate;
    public CarSelectScreen carSelect;
    public LevelSelectScreen levelSelect;
    public LoadingScreen loading;
    public PlayScreen play;
    public LevelFinishedScreen levelFinished;

    public Dialog dialogPrefab;
    public Transform dialogParent;
    public AudioBinding audioBinding;
    public GameObject waterPrefab, mudPrefab, smokePrefab;
    public BaseCar defaultCar;
    public DataForGameType data;
    public Image background;
    public AudioSource music;
    public UIClickForwarder soundButton, musicButton, noAdsButton;
    public string noAdsSKU = "no_ads";
    public float unlockHours = 24;
    public int levels = 9;

    /// <summary>
    /// One-shot callback, run once Main has set up (instead of showing world select), then cleared.
    /// </summary>
    public static Action onLoad;

    public RxRef<WorldModel> selectedWorld { get; private set; }

    ScreenController sc;
    CarSprites car;
    int level;
    string label;
    float nextTick;

    void Awake() {
      DontDestroyOnLoad(gameObject);
      Settings.init();
      AudioPlayer.init(new AudioPlayer(audioBinding));
      Dialog.init(dialogPrefab, dialogParent);
      WaterSplash.init(waterPrefab, mudPrefab, smokePrefab);
      var worlds = data.worlds.Select(b => new WorldModel(b)).ToArray();
      // The first world is free.
      worlds[0].unlockPermanently();
      selectedWorld = new RxRef<WorldModel>(worlds[0]);
      sc = new ScreenController();
      foreach (var s in new Screen[] {
        worldSelect, worldUnlock, noAds, parentalGate, carSelect, levelSelect, loading, play, levelFinished
      }) s.setup(selectedWorld);
      parentalGate.firstInit(sc);
      worldSelect.init(worlds);
      TLPGame.instance.ads.onSuccess(ads => worldUnlock.init(ads.currentIncentivized));

      worldSelect.worldClick.subscribe(w => {
        selectedWorld.value = w;
        if (w.isUnlocked || w.isUnlockedTimed) sc.show(carSelect);
        else {
          worldUnlock.buyPack.gameObject.SetActive(w.purchaseInfo.isDefined);
          sc.show(worldUnlock);
        }
      });
      worldUnlock.watchedIncentivized.subscribe(_ => {
        selectedWorld.value.unlockTimed(DateTime.Now.AddHours(unlockHours));
        sc.show(carSelect);
      });
      worldUnlock.buyPack.onClick.subscribe(_ =>
        selectedWorld.value.purchaseInfo.each(p => sc.show(parentalGate.init(() => p.buy())))
      );
      var noAdsPurchase = TLPIAB.getPurchase(noAdsSKU, false);
      noAdsPurchase.purchadedVal.subscribe(bought => {
        if (bought) TLPGame.instance.ads.onSuccess(ads => ads.suicide());
      });
      noAdsButton.onClick.subscribe(_ => sc.show(noAds));
      noAds.buyAds.onClick.subscribe(_ => sc.show(parentalGate.init(() => noAdsPurchase.buy())));

      carSelect.carClick.subscribe(c => { car = c; sc.show(levelSelect); });
      levelSelect.levelClick.subscribe(l => {
        if (selectedWorld.value.canPlayLevel(l)) startLevel(l, selectedWorld.value.getLevelLabel(l));
      });
      play.finished.subscribe(t => {
        if (t._1) selectedWorld.value.levelCompleted(level);
        levelFinished.refresh(t._1, t._2, t._3);
        sc.show(levelFinished);
      });
      levelFinished.restartClick.subscribe(_ => startLevel(level, label));
      levelFinished.nextClick.subscribe(_ => {
        var w = selectedWorld.value;
        if (level < levels && w.canPlayLevel(level + 1)) startLevel(level + 1, w.getLevelLabel(level + 1));
        else sc.show(levelSelect);
      });

      selectedWorld.subscribe(w => background.sprite = w.binding.background);
      sc.active.subscribe(s => background.gameObject.SetActive(s && s.useBackground));
      music.clip = data.backgroundAudio;
      music.loop = true;
      Settings.musicEnabled.subscribe(on => { if (on) music.Play(); else music.Stop(); });
      soundButton.onClick.subscribe(_ => Settings.soundsEnabled.value = !Settings.soundsEnabled.value);
      musicButton.onClick.subscribe(_ => Settings.musicEnabled.value = !Settings.musicEnabled.value);
    }

    void Start() {
      if (onLoad != null) {
        var a = onLoad;
        onLoad = null;
        a();
      } else {
        SceneManager.LoadScene("Empty");
        sc.show(worldSelect);
      }
    }

    void Update() {
      if (Input.GetKeyDown(KeyCode.Escape) && !Dialog.handleBack()) sc.back();
      if (Time.time >= nextTick) {
        nextTick = Time.time + 1;
        if (sc.active.value) sc.active.value.tick();
      }
    }

    /// <summary>
    /// Level 0 is a level scene started on its own (test mode): it is not counted.
    /// </summary>
    void startLevel(int l, string name) {
      level = l;
      label = name;
      var w = selectedWorld.value;
      if (l > 0) w.levelStarted(l);
      sc.show(loading);
      Physics2D.gravity = new Vector2(0, w.binding.gravity);
      Level.onLoad = playLevel;
      SceneManager.LoadScene(name);
    }

    void playLevel() {
      var b = selectedWorld.value.binding;
      sc.show(play.init(b.customCar ? b.customCar : defaultCar, car, b, label));
    }

    /// <summary>
    /// Plays the level scene already loaded, with the selected world and its first car.
    /// </summary>
    public void testMode() {
      var b = selectedWorld.value.binding;
      car = b.cars[0];
      label = Application.loadedLevelName;
      Physics2D.gravity = new Vector2(0, b.gravity);
      playLevel();
    }

    public static void buttonEvent(string name) { TLPGame.instance.analytics.Event("Button", name); }
  }
}
