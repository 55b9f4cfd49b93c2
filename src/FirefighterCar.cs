/*
 * Car with a water cannon and monkey spawning, wired to the UI in initCustomUI. Pressing and
 * releasing the water button turns the cannon on and off. While the cannon has a target, the
 * monkey button spawns a random monkey prefab near the body, at most once per monkeySpawnDelay
 * seconds. Update dims the monkey button to half alpha when there is no target.
 */
using System;
using Assets.Code;
using Assets.Code.Screens;
using com.tinylabproductions.TLPLib.Extensions;
using TouchScript.Gestures.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  class FirefighterCar : Car {
    [Header("Firefighter stuff")]
    public GameObject[] monkeys;
    public Vector3 mokeySpawnOffset;
    public float monkeySpawnDelay = 1f;
    /// <summary>
    /// Starting at -1 lets the first click through: with a delay of 1, Time.time &lt; 0 is never
    /// true.
    /// </summary>
    float lastSpawnTime = -1;

    Firefighters.FirefighterCannon cannon;
    Image monkeyImage;

    public override void initCustomUI(GameObject customUI) {
      var b = customUI.GetComponent<FirefighterUIBinding>();

      monkeyImage = b.monkey.GetComponent<Image>();

      var up = b.water.gameObject.EnsureComponent<com.tinylabproductions.TLPLib.Components.UIDownUpForwarder>();
      cannon = GetComponentInChildren<Firefighters.FirefighterCannon>();
      cannon.init(body);
      up.onUp.subscribe(_ => {
        cannon.enableCannon(false);
      });
      up.onDown.subscribe(_ => {
        cannon.enableCannon(true);
      });
      b.monkey.onClick.subscribe(_ => {
        if (!cannon.activeTarget) return;
        if (Time.time < lastSpawnTime + monkeySpawnDelay) return;
        lastSpawnTime = Time.time;
        var spawnPos = body.transform.position + mokeySpawnOffset;
        UnityEngine.Object.Instantiate(monkeys.random().get, spawnPos, Quaternion.identity);
      });
    }

    /// <summary>
    /// monkeyImage and cannon are set only in initCustomUI, which must run before the first Update.
    /// </summary>
    internal void Update() {
      monkeyImage.color = new Color(
        1, 1, 1, 
        cannon.activeTarget ? 1 : 0.5f
      );
    }
  }
}
