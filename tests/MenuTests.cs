using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Models;
using Assets.Code.Screens;
using com.tinylabproductions.TLPGame;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
  public class MenuTests : Play {
    static Main main => find<Main>();
    static object get(object o, string f) => o.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    static WorldModel[] worlds => (WorldModel[])get(main.worldSelect, "worlds");
    static WorldButton[] tiles => main.worldSelect.GetComponentsInChildren<WorldButton>();
    static Transform part(Component c, string n) => c.GetComponentsInChildren<Transform>(true).First(t => t.name == n);
    static string txt(Component c, string n) => part(c, n).GetComponent<Text>().text;
    static bool on(Component c, string n) => part(c, n).gameObject.activeInHierarchy;
    static bool has(string label) { try { button(label); return true; } catch (InvalidOperationException) { return false; } }
    static void esc() => hold(KeyCode.Escape, 0.5f);

    static string capture(Action a) {
      var o = Console.Out;
      var w = new StringWriter();
      Console.SetOut(w);
      try { a(); } finally { Console.SetOut(o); }
      return w.ToString();
    }

    static void answer(bool right) {
      var n = int.Parse(txt(active, "Question").Split(' ')[0]) * 5;
      Host.click(active.GetComponentsInChildren<ParentalButton>().First(b => (txt(b, "Label") == n + "") == right).gameObject);
      Host.run(1);
    }

    static void closes(Dialog d, GameObject b) {
      Host.click(b);
      Host.run(0.5f);
      Assert.False(d.gameObject.activeSelf);
    }

    // Job 1: Main sets up, Empty shows behind, world select lists the five worlds, first unlocked, Giftiz hidden.
    [Fact]
    public void Start() {
      Game.start("Main");
      Assert.IsType<WorldSelectScreen>(active);
      Assert.Equal("farm ground", find<Empty>().GetComponentInChildren<Ferr2DT_PathTerrain>().TerrainMaterial.name);
      Assert.Equal(new[] { "Farm", "Hills", "Sea", "Pony Land", "Fire Rescue" }, tiles.Select(t => txt(t, "Label")));
      Assert.Equal(new[] { "play", "lock", "lock", "lock", "lock" }, tiles.Select(t => part(t, "Lock").GetComponent<Image>().sprite.name));
      Assert.Equal(new[] { false, true, true, true, true }, tiles.Select(t => on(t, "Unlock") && on(t, "Chains")));
      Assert.DoesNotContain(tiles, t => on(t, "Timer"));
      Assert.True(Settings.soundsEnabled.value);
      Assert.True(main.music.isPlaying);
      Assert.DoesNotContain(Game.buttons(), g => g.name == "Giftiz");
    }

    // Job 2: watching an ad unlocks a world till a stored date; its tile counts down after a restart.
    [Fact]
    public void UnlockByAd() {
      Game.start("Main");
      tap("Hills");
      Assert.IsType<WorldUnlockScreen>(active);
      tap("Watch an ad");
      Assert.IsType<CarSelectScreen>(active);
      restart();
      Host.run(1);
      Assert.True(on(tiles[1], "Timer"));
      Assert.False(on(tiles[1], "Unlock"));
      Assert.Equal("23 h", txt(tiles[1], "Time"));
      tap("Hills");
      Assert.IsType<CarSelectScreen>(active);
    }

    // Job 3: buying a world asks billing (unpaid, nothing unlocks); bought SKUs unlock the world and stop the ads.
    [Fact]
    public void BuyWorldOrNoAds() {
      Game.start("Main");
      tap("Sea");
      tap("Buy this world");
      Assert.IsType<ParentalGateScreen>(active);
      Assert.Contains("[billing] sea_world: billing answered unpaid", capture(() => answer(true)));
      Assert.IsType<WorldUnlockScreen>(active);
      Assert.False(worlds[2].isUnlocked);
      Assert.True(has("Watch an ad"));
      TLPIAB.markBought("no_ads");
      Host.run(0.5f);
      Assert.False(has("Watch an ad"));
      Assert.False(worlds[2].isUnlocked);
      restart();
      TLPIAB.markBought("sea_world");
      tap("Sea");
      Assert.IsType<CarSelectScreen>(active);
      esc();
      Assert.False(on(tiles[2], "Unlock"));
      tap("Fire Rescue");
      Assert.IsType<WorldUnlockScreen>(active);
      Assert.False(has("Watch an ad"));
    }

    // Job 4: the gate asks "n x 5 = ?"; a wrong number shows "Wrong answer" and goes back, the right one runs the action.
    [Fact]
    public void ParentalGate() {
      Game.start("Main");
      tap("no ads");
      tap("Remove ads");
      Assert.IsType<ParentalGateScreen>(active);
      Assert.Matches(@"^[5-9] x 5 = \?$", txt(active, "Question"));
      Assert.Equal(6, active.GetComponentsInChildren<ParentalButton>().Length);
      Assert.DoesNotContain("[billing]", capture(() => answer(false)));
      Assert.IsType<NoAdsScreen>(active);
      Assert.Equal("Wrong answer", find<Dialog>().text.text);
      Assert.Null(Dialog.currentDialog);
      tap("Remove ads");
      Assert.Contains("[billing] no_ads", capture(() => answer(true)));
      Assert.IsType<NoAdsScreen>(active);
      Assert.Equal(new[] { "Parental Gate | Failed |  | ", "Parental Gate | Success |  | " }, events.Where(e => e.StartsWith("Parental")));
    }

    // Job 5: car select pages the world's cars, hides prev/next at the ends; a tap picks that car and opens level select.
    [Fact]
    public void ChooseCar() {
      Game.start("Main");
      tap("Farm");
      string[] cars() => active.GetComponentsInChildren<CarButton>().Select(c => c.GetComponent<Image>().sprite.name).ToArray();
      var first = new[] { "red car", "blue car", "green car", "yellow car" };
      Assert.Equal(first, cars());
      Assert.False(has("<"));
      tap(">");
      Assert.Equal(new[] { "tractor", "jeep" }, cars());
      Assert.True(has("<"));
      Assert.False(has(">"));
      tap("<");
      Assert.Equal(first, cars());
      tap(">");
      tap("jeep");
      Assert.IsType<LevelSelectScreen>(active);
      Assert.Equal("Jeep", ((CarSprites)get(main, "car")).name);
    }

    // Job 6: nine level buttons in the world's colours; locked ones show a lock and don't start, level 1 starts.
    [Fact]
    public void ChooseLevel() {
      Game.start("Main");
      tap("Farm");
      tap("red car");
      var bs = active.GetComponentsInChildren<LevelButton>();
      var c = main.data.worlds[0].levelButtonColor;
      Assert.Equal(Enumerable.Range(1, 9).Select(i => i + ""), bs.Select(b => txt(b, "Label")));
      Assert.All(bs, b => {
        Assert.Equal(c, b.GetComponent<Image>().color);
        Assert.Equal(c, part(b, "Label").GetComponent<Text>().color);
        Assert.Equal(c, part(b, "Lock").GetComponent<Image>().color);
        Assert.Equal("lock", part(b, "Lock").GetComponent<Image>().sprite.name);
      });
      Assert.Equal(Enumerable.Range(1, 9).Select(i => i > 1), bs.Select(b => on(b, "Lock")));
      tap("2");
      Assert.IsType<LevelSelectScreen>(active);
      Host.click(button("1"));
      Assert.IsType<LoadingScreen>(active);
    }

    // Job 10: levels completed, times played, permanent and dated unlocks, sound and music survive a restart.
    [Fact]
    public void ProgressSurvivesRestart() {
      Game.start("Main");
      tap("sound");
      tap("music");
      worlds[1].unlockPermanently();
      worlds[2].unlockTimed(DateTime.Now.AddDays(2));
      worlds[0].levelCompleted(1);
      tap("Farm");
      tap("red car");
      Host.click(button("2"));
      restart();
      Assert.False(Settings.soundsEnabled.value);
      Assert.False(Settings.musicEnabled.value);
      Assert.False(main.music.isPlaying);
      var w = worlds;
      Assert.True(w[1].isUnlocked);
      Assert.True(w[2].isUnlockedTimed);
      Assert.False(w[3].isUnlocked || w[3].isUnlockedTimed);
      Assert.Equal(1, w[0].levelsCompleted.value);
      w[0].levelCompleted(2);
      Assert.Contains("Level-v2 Times till first completion | Farm Level 2 | 1 | ", events);
    }

    // Job 11: Escape closes an open dialog, else goes back through history, skipping result, loading and play.
    [Fact]
    public void Back() {
      Game.start("Main");
      tap("Farm");
      tap("red car");
      tap("1");
      Assert.IsType<PlayScreen>(active);
      PlayScreen.instance.car.body.transform.position = new Vector3(0, -30, 0);
      Host.run(1);
      Assert.IsType<LevelFinishedScreen>(active);
      esc();
      Assert.IsType<LevelSelectScreen>(active);
      var d = Dialog.create("Quit?", "Yes");
      esc();
      Assert.False(d.gameObject.activeSelf);
      Assert.IsType<LevelSelectScreen>(active);
      esc();
      Assert.IsType<CarSelectScreen>(active);
      esc();
      esc();
      Assert.IsType<WorldSelectScreen>(active);
    }

    // Job 17: the offerwall button shows once the offerwall is ready; a tap opens it and sends its event.
    [Fact]
    public void Offerwall() {
      Host.loadScene("Main");
      var ow = find<OfferwallButton>();
      Assert.False(ow.image.enabled);
      Host.run(1);
      Assert.True(ow.image.enabled);
      Assert.Contains("[offerwall] shown", capture(() => tap("offers")));
      Assert.Contains("Button | Offerwall-click-fixed |  | ", events);
    }

    // Job 19: dialogs with one or two coloured buttons, optional input and close button, slide in and out; any button closes.
    [Fact]
    public void Dialogs() {
      Game.start("Main");
      var d = Dialog.create("Your name?", "OK", Dialog.ButtonColor.GREEN, "Cancel", Dialog.ButtonColor.ORANGE, useInput: true);
      Assert.True(d.transform.localPosition.y > 900);
      Host.run(0.5f);
      Assert.Equal(0, d.transform.localPosition.y, 3);
      Assert.Equal("Your name?", d.text.text);
      Assert.True(d.closeButton.activeSelf && d.input.gameObject.activeSelf && d.overlay.activeSelf);
      Assert.Equal("Enter text...", d.placeHolder.text);
      foreach (var (b, l, s, c) in new[] { (d.button1, "OK", "green button", d.greenColor), (d.button2, "Cancel", "orange button", d.orangeColor) }) {
        Assert.Equal(l, b.GetComponentInChildren<Text>().text);
        Assert.Equal(c, b.GetComponentInChildren<Text>().color);
        Assert.Equal(s, b.GetComponent<Image>().sprite.name);
      }
      Host.click(d.button2);
      Host.run(0.2f);
      Assert.True(d.transform.localPosition.y < -100);
      Host.run(0.3f);
      Assert.False(d.gameObject.activeSelf);
      d = Dialog.create("Hello", "OK", closeButton: false);
      Assert.False(d.button2.activeSelf || d.closeButton.activeSelf || d.input.gameObject.activeSelf);
      closes(d, d.button1);
      d = Dialog.create("Bye");
      Assert.False(d.button1.activeSelf);
      closes(d, d.closeButton);
    }

    // WorldModel rules: canPlayLevel, progress only rises with one analytics pair, unlockTimed never shortens, stored date and bought purchase.
    [Fact]
    public void WorldModelRules() {
      Game.start("Main");
      var (b, sea) = (main.data.worlds, worlds[2]);
      Assert.True(sea.canPlayLevel(1));
      Assert.False(sea.canPlayLevel(2));
      sea.levelCompleted(3);
      sea.levelCompleted(3);
      sea.levelCompleted(2);
      Assert.Equal(3, sea.levelsCompleted.value);
      Assert.True(sea.canPlayLevel(4));
      Assert.False(sea.canPlayLevel(5));
      Assert.Equal(new[] { "Level-v2 | Completed first time | Sea Level 3 | ", "Level-v2 Times till first completion | Sea Level 3 | 0 | " },
        events.Where(e => e.StartsWith("Level-v2")));
      sea.unlockTimed(100.0);
      sea.unlockTimed(10.0);
      Assert.InRange(sea.tempUnlockTime - Time.time, 99.9, 100.1);
      sea.unlockTimed(DateTime.Now.AddDays(2));
      sea.unlockTimed(DateTime.Now.AddHours(1));
      Assert.InRange(new WorldModel(b[2]).tempUnlockTime - Time.time, 172790, 172800);
      Assert.False(new WorldModel(b[3]).isUnlocked);
      TLPIAB.markBought("pony_world");
      Assert.True(new WorldModel(b[3]).isUnlocked);
      Assert.False(new WorldModel(b[1]).purchaseInfo.isDefined);
    }

    // Dialog rules: back closes only a tracked (not separate) dialog, once while it slides out; a pooled dialog is reused with its input cleared and old handlers gone.
    [Fact]
    public void DialogBackAndReuse() {
      Game.start("Main");
      Assert.False(Dialog.handleBack());
      var d = Dialog.create("Name?", "OK", useInput: true);
      d.input.text = "Tom";
      var clicks = 0;
      d.onButton1.subscribe(_ => clicks++);
      Assert.True(Dialog.handleBack());
      Dialog.handleBack();
      Host.run(0.5f);
      Assert.False(d.gameObject.activeSelf);
      var e = Dialog.create("Saved", "OK", instantiateSeparatly: true);
      Assert.Same(d, e);
      Assert.NotSame(e, Dialog.create("Busy", instantiateSeparatly: true));
      Assert.Equal("", e.input.text);
      Assert.False(Dialog.handleBack());
      Assert.True(e.gameObject.activeSelf && !e.overlay.activeSelf);
      Host.click(e.button1);
      Assert.Equal(0, clicks);
      Assert.False(e.gameObject.activeSelf);
    }

    // WorldButton countdown on the world tiles: days "1 d", hours "1 h", under an hour m:ss "2:05".
    [Fact]
    public void WorldButtonCountdown() {
      Game.start("Main");
      var w = worlds;
      w[1].unlockTimed(90061.0);
      w[2].unlockTimed(3700.0);
      w[3].unlockTimed(124.5);
      main.worldSelect.tick();
      Assert.Equal(new[] { "1 d", "1 h", "2:05" }, tiles.Skip(1).Take(3).Select(t => txt(t, "Time")));
      Assert.Equal(new[] { false, true, true, true, false }, tiles.Select(t => on(t, "Timer")));
    }
  }
}
