/*
 * Shows an offerwall button icon only while the offerwall says it is ready, and opens the
 * offerwall on click. Once instance.offerwall succeeds, Start subscribes the click handler and
 * stores the offerwall. Update then copies its readiness into image.enabled every frame. Awake
 * hides the image until that first update runs.
 */
namespace Assets.Code
{
    using System;
    using com.tinylabproductions.TLPGame.Offerwalls;
    using com.tinylabproductions.TLPLib.Collection;
    using com.tinylabproductions.TLPLib.Components;
    using com.tinylabproductions.TLPLib.Data;
    using com.tinylabproductions.TLPLib.Functional;
    using com.tinylabproductions.TLPLib.Reactive;
    using com.tinylabproductions.TLPLib.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityF = UnityEngine.Object;
    using static com.tinylabproductions.TLPLib.Functional.F;
    using static com.tinylabproductions.TLPGame.TLPGame;

    public class OfferwallButton : MonoBehaviour 
    {
        public UIClickForwarder button;
        public Image image;

        private Option<TLPOfferwall> offerwallOpt = none<TLPOfferwall>();

        internal void Awake() { image.enabled = false; }
	
        internal void Start() {
            instance.offerwall.onSuccess(ow => {
                button.onClick.subscribe(_ => {
                    // The visible icon doubles as the ready flag, so a click while the icon is
                    // hidden does nothing.
                    if (image.enabled) {
                        Main.buttonEvent("Offerwall-click-fixed");
                        ow.show();
                    }
                });
            });
            instance.offerwall.onSuccess(ow => offerwallOpt = some(ow));
        }

        internal void Update() { offerwallOpt.each(ow => image.enabled = ow.isReady); }
    }
}
