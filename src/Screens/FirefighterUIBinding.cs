/*
 * Holds two click forwarders, monkey and water, for other code to subscribe to.
 */
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens
{
    public class FirefighterUIBinding : MonoBehaviour
    {
        public UIClickForwarder monkey;
        public UIClickForwarder water;
    }
}
