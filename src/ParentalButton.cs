/*
 * A button that shows a number; onClick emits the number stored by init each time it is clicked.
 */
namespace Assets.Code
{
    using System;
    using com.tinylabproductions.TLPLib.Components;
    using UnityEngine;
    using UnityEngine.UI;

    public class ParentalButton : MonoBehaviour
    {
        [SerializeField] private Text label = null;

        private int number;

        public com.tinylabproductions.TLPLib.Reactive.IObservable<int> onClick;

        /// <summary>
        /// The lambda reads the field on every click, so a later init call changes what clicks
        /// report.
        /// </summary>
        public void Awake() { onClick = gameObject.AddComponent<UIClickForwarder>().onClick.map(_ => number); }

        public void init(int number)
        {
            label.text = number.ToString();
            this.number = number;
        }
    }
}
