/*
 * Runs an unlock dialog that starts with its watch-ad, buy-pack and buy-all buttons hidden and
 * both prices blank. init subscribes to the current incentivized-ad option. It shows the ad button
 * when an ad exists or when running in the editor or a Windows player. On those two platforms a
 * click pushes watchedIncentivized at once. Elsewhere it runs the stored ad function and pushes
 * only when that completes with true. On enable, the pack price comes from the selected world's
 * purchase details when present.
 */
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using static com.tinylabproductions.TLPGame.TLPGame;

namespace Assets.Code.Screens {
  public class WorldUnlockScreen : Screen {
    public UIClickForwarder watchAds;
    public UIClickForwarder buyPack;
    public UIClickForwarder buyAll;
    public Text packPrice;
    public Text allPrice;

    /// <summary>
    /// YES you can spam this subject BUT you're a dick if you do
    /// </summary>
    public Subject<Unit> watchedIncentivized = new Subject<Unit>();

    private Option<ShowIncentivizedAd> incOpt;

    public override void afterAwake() {
      watchAds.gameObject.SetActive(false);
      buyPack.gameObject.SetActive(false);
      buyAll.gameObject.SetActive(false);

      allPrice.text = "";
      packPrice.text = "";

      watchAds.onClick.subscribe(_ => {
        if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
          watchedIncentivized.push(F.unit);
        }
        else incOpt.each(incFn => incFn()
          .onSuccess(b => { if (b) watchedIncentivized.push(F.unit); })
        );
      });
    }

    public void init([NotNull] IObservable<Option<ShowIncentivizedAd>> currentIncentivized) {
      currentIncentivized.subscribe(incOpt => {
        watchAds.gameObject.SetActive(
          incOpt.isDefined || Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer
        );
        // The click handler registered in afterAwake reads this stored option, so clicks before
        // init find it empty.
        this.incOpt = incOpt;
      });
    }

    void OnEnable() {
      selectedWorld.value.purchaseInfo.each(p => p.details.value.each(d => packPrice.text = d.Price));
    }

    public bool hasActiveButtons() {
      return watchAds.gameObject.activeSelf || buyPack.gameObject.activeSelf || buyAll.gameObject.activeSelf;
    }
  }
}
