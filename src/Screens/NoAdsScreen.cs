/*
 * Hides the buy-all button and blanks both price labels once the screen wakes, so only the ads
 * button stays visible and both prices show empty text until something else fills them.
 */
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Components.DOTween;
using com.tinylabproductions.TLPLib.Configuration;
using com.tinylabproductions.TLPLib.Functional;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens
{
    public class NoAdsScreen : Screen {
        public UIClickForwarder buyAds, buyAll;
        public Text adsPrice, allPrice;

        public override void afterAwake() {
            buyAll.gameObject.SetActive(false);
            allPrice.text = "";
            adsPrice.text = "";
        }
    }
}
