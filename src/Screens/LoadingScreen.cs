/*
 * A screen exposing a RawImage, kept out of screen history.
 */
namespace Assets.Code.Screens
{
    using com.tinylabproductions.TLPLib.Functional;
    using UnityEngine.UI;

    public class LoadingScreen : Screen
    {
        public RawImage image;

        public override bool recordInHistory => false;
    }
}
