/*
 * Keeps one world's progress and unlock state in preference values keyed by the binding prefix:
 * the highest completed level, a play count per level, a permanent-unlock flag and a timed-unlock
 * end date. The constructor loads them and mirrors the completed level into a reactive reference.
 * When a purchase exists, the constructor also unlocks the world once that purchase reports
 * purchased. isUnlocked is an in-memory flag, while isUnlockedTimed compares a game-clock deadline
 * with Time.time. refreshTimed turns the stored wall-clock end date into that deadline.
 */
using System;
using com.tinylabproductions.TLPGame;
using TLPLib.TLPUtils;
using static com.tinylabproductions.TLPLib.Data.PrefValue;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using static com.tinylabproductions.TLPGame.TLPGame;
using static System.Globalization.CultureInfo;

namespace Assets.Code.Models {
  public class WorldModel {
    public readonly WorldBinding binding;

    /// <summary>
    /// Play counters exist only for levels 1 to 12, because levelStarted and levelCompleted index
    /// timesPlayed with level - 1.
    /// </summary>
    const int LEVELS_PER_WORLD = 12;

    public readonly RxRef<int> levelsCompleted;
    readonly Val<bool> permanentlyUnlocked;
    readonly Val<int> _levelsCompleted;
    readonly Val<int>[] timesPlayed;
    readonly Val<string> unlockedEndDate;

    public bool isUnlocked { get; private set; }
    public bool isUnlockedTimed { get { return tempUnlockTime >= Time.time; } }
    public double tempUnlockTime { get; private set; }

    public readonly Option<TLPIAB.SimplePurchase> purchaseInfo;

    public WorldModel(WorldBinding binding) {
      this.binding = binding;

      _levelsCompleted = integer("completed|" + binding.prefix, 0);
      permanentlyUnlocked = boolean("permanent|" + binding.prefix, false);
      timesPlayed = new Val<int>[LEVELS_PER_WORLD];
      // The default end date lies in the past, so refreshTimed then passes a negative duration
      // that Math.Max ignores.
      unlockedEndDate = str("time|" + binding.prefix, serializeDate(new DateTime(2000, 1, 1)));

      for (int i = 0; i < LEVELS_PER_WORLD; i++) {
        timesPlayed[i] = integer("times|" + getLevelLabel(i + 1), 0);
      }
      isUnlocked = false;

      levelsCompleted = new RxRef<int>(_levelsCompleted.read);
      purchaseInfo = (binding.androidSKU != "").opt(() => TLPIAB.getPurchase(binding.androidSKU, true));
      purchaseInfo.each(p => p.purchadedVal.subscribe(purchased => {
        if (purchased) {
          unlockTemporary();
          instance.ads.onSuccess(ads => ads.suicide());
        }
      }));

      // The permanent flag is stored, but isUnlocked itself starts false and is rebuilt on each
      // construction.
      if (permanentlyUnlocked.read) {unlockTemporary();}
      refreshTimed();
    }

    /// <summary>
    /// Does this world appear unlocked?
    /// Would reset on pause for example
    /// </summary>
    public void unlockTemporary() {isUnlocked = true;}
    /// <summary>
    /// Unlocks this world and stores the unlock so it survives restarts.
    /// </summary>
    public void unlockPermanently() {
      permanentlyUnlocked.write(true);
      unlockTemporary();
    }

    public void levelStarted(int level) {
      var counter = timesPlayed[level - 1];
      counter.write(counter.read + 1);
    }
    public void levelCompleted(int level) {
      // With 3 completed, finishing level 2 changes nothing and finishing level 5 stores 5 even
      // though level 4 was skipped.
      if (level > _levelsCompleted.read) {
        instance.analytics.Event(
          "Level-v2", "Completed first time", getLevelLabel(level), eventValue: null
        );
        instance.analytics.Event(
          "Level-v2 Times till first completion", getLevelLabel(level), timesPlayed[level - 1].read.ToString(), eventValue: null
        );
        _levelsCompleted.write(level);
        levelsCompleted.value = level;
      }
    }

    public bool canPlayLevel(int level) {
      // With 3 completed, levels up to 4 are playable.
      return level <= levelsCompleted.value + 1;
    }

    public string getLevelLabel(int level) { return binding.prefix + " Level " + level; }

    /// <summary>
    /// Unlocks this world for at least <code>seconds</code> seconds from now.
    /// Never shortens an unlock that lasts longer.
    /// </summary>
    public void unlockTimed(double seconds) {
      // With deadline 100, Time.time 50 and seconds 30, max(100, 80) keeps 100.
      tempUnlockTime = Math.Max(tempUnlockTime, Time.time + seconds);
    }

    /// <summary>
    /// Unlocks this world till date.
    /// Never shortens a stored unlock that lasts longer.
    /// </summary>
    public void unlockTimed(DateTime date) {
      var storedDate = deserializeDate(unlockedEndDate.read);
      if (storedDate < date) {
        unlockedEndDate.write(serializeDate(date));
      }
      refreshTimed();
    }

    void refreshTimed() {
      unlockTimed(deserializeDate(unlockedEndDate.read).Subtract(DateTime.Now).TotalSeconds);
    }

    /// <summary>
    /// deserializeDate reverses this through DateTime.FromBinary, and long.Parse throws on a
    /// non-numeric stored string.
    /// </summary>
    string serializeDate([NotNull] DateTime date) {return date.ToBinary().ToString();}
    [NotNull] DateTime deserializeDate([NotNull] string s) {return DateTime.FromBinary(long.Parse(s));}
  }
}
