/*
 * Pooled modal dialog with text, up to two colored buttons, an optional close button, an input
 * field and an overlay. init must run first to set the shared parent and pool. create borrows an
 * instance, lays it out and wires its buttons; unless created separately, it also becomes
 * currentDialog and slides in. close slides it out when animated, then destroy clears
 * currentDialog, resets click forwarders and returns it to the pool.
 */
using DG.Tweening;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine.UI;
using UnityEngine;
using static com.tinylabproductions.TLPLib.Extensions.GameObjectExts;
using static com.tinylabproductions.TLPLib.Extensions.ComponentExts;
using Assets.Code.Utils;

namespace Assets.Code.Screens
{
    public class Dialog : MonoBehaviour {
        public Text text;
        public GameObject closeButton, button1, button2, overlay;

        public Sprite greenSprite, orangeSprite;
        public Color greenColor, orangeColor;
        public float animationDuration = 0.4f;
        public InputField input;
        [System.NonSerialized] public bool useAnimation = false;
        private bool closing;

        private static Transform defaultParent;
        private static GameObjectPool<Dialog> pool;
        public static Dialog currentDialog;

        /// <summary>
        /// Returns true when an open tracked dialog took the back action by closing, and false when
        /// none is open.
        /// </summary>
        public static bool handleBack()
        {
            if (currentDialog != null)
            {
                currentDialog.close();
                return true;
            }
            return false;
        }

        public static void init(Dialog prefab, Transform defaultParent) {
            Dialog.defaultParent = defaultParent;
            pool = new GameObjectPool<Dialog>(
                "Dialog pool", () => Instantiate(prefab), go => go.input.text = "", delegate {}
            );
        }

        public static Dialog createShortInfo(string text, float height = 200) {
            // One orange Close button, no corner close button, and created separately, so it has
            // no overlay or animation and is not tracked as currentDialog.
            return create(text, "Close", ButtonColor.ORANGE, null, ButtonColor.GREEN, false, true, false, 600, height);
        }

    	public static Dialog create(
    		string text, string button1Text = null, ButtonColor button1Color = ButtonColor.ORANGE,
    		string button2Text = null, ButtonColor button2Color = ButtonColor.GREEN,
    		bool closeButton = true,
    		bool instantiateSeparatly = false,
    		bool useInput = false,
    		float width = 600, float height = 350,
    		bool closeOnAnyButton = true
    	) {
            var go = pool.borrow();
            go.transform.SetParent(defaultParent, false);
            var rect = go.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(width, height);
            // Reset each time because a reused dialog keeps whatever position its last slide-out
            // left it in.
            rect.anchoredPosition = Vector3.zero;

            go.text.text = text;

            go.closeButton.SetActive(closeButton);
    		go.overlay.SetActive(!instantiateSeparatly);
    		go.input.gameObject.SetActive(useInput);
    		if(useInput)
    			go.placeHolder.text = "Enter text...";
    		
       	    go.setupButton(go.button1, button1Text, button1Color, closeOnAnyButton);
            go.setupButton(go.button2, button2Text, button2Color, closeOnAnyButton);

            // A new subscription is added on every create; destroy calls reset on every child
            // UIClickForwarder before the dialog is released.
            go.onClose.subscribe(_ => go.close());

    		// Only dialogs with an overlay slide in and out; separate ones appear and vanish at
    		// once.
    		go.useAnimation = !instantiateSeparatly;
            go.closing = false;
            
            // Separate dialogs are not tracked, so handleBack ignores them.
            if (!instantiateSeparatly) currentDialog = go;
            go.show();
            return go;
        }

        public IObservable<Unit> onClose => closeButton.uiClick();
        public IObservable<Unit> onButton1 => button1.uiClick();
        public IObservable<Unit> onButton2 => button2.uiClick();

        /// <summary>
        /// Each read builds a new Subject with three fresh subscriptions that merge the clicks into
        /// one Button stream.
        /// </summary>
        public IObservable<Button> onButton {
            get {
                var s = new Subject<Button>();
                onClose.subscribe(_ => s.push(Button.CLOSE));
                onButton1.subscribe(_ => s.push(Button.BUTTON1));
                onButton2.subscribe(_ => s.push(Button.BUTTON2));
                return s;
            }
        }

        public Text placeHolder => input.placeholder.GetComponent<Text>();

        public void setupButton(GameObject button, string text, ButtonColor color, bool subscribeClose) {
            if (text == null) {
                button.SetActive(false);
            }
            else {
                button.SetActive(true);
                var buttonText = button.GetComponentInChildren<Text>();
                buttonText.text = text;
                // Any color other than GREEN gets the orange text color and sprite.
                buttonText.color = color == ButtonColor.GREEN ? greenColor : orangeColor;
                button.GetComponent<Image>().sprite = color == ButtonColor.GREEN ? greenSprite : orangeSprite;
                // With closeOnAnyButton set, this button also closes the dialog, in addition to
                // any handlers the caller adds.
                if (subscribeClose) button.uiClick().subscribe(_ => close());
            }
        }

        public void show() {
    		if(useAnimation) {
                // From() animates from local Y 1000 back to the current position, a slide-in from
                // above.
                transform.DOLocalMoveY(1000, animationDuration).From();
    		}
        }

        public void close() {
            // A second Back or tap during the slide-out must not release the dialog twice.
            if (closing) return;
            closing = true;
            // The overlay is hidden at once, before the slide-out ends.
            overlay.SetActive(false);
    		
    		if(useAnimation) {
                // The dialog is released only when the tween completes.
                transform.DOLocalMoveY(-1000, animationDuration).OnComplete(destroy);
    		} else {
    			destroy();
    		}
        }

        public void destroy() {
            // Clears the static slot only if it still points here, so a newer dialog stays
            // tracked.
            if(currentDialog == this) currentDialog = null;
            foreach (var clickForwarder in GetComponentsInChildren<UIClickForwarder>()) {
                clickForwarder.reset();
            }
            pool.release(this);
        }

        public enum ButtonColor {
            GREEN, ORANGE
        }

        public enum Button {
            CLOSE, BUTTON1, BUTTON2
        }
    }
}
