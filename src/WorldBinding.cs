/*
 * Per-world settings held on a component: visuals, level button colors, cars, physics and camera
 * tuning. Three colors are derived. Each returns its custom value only when its use flag is on,
 * and otherwise falls back to levelButtonColor.
 */
using com.tinylabproductions.TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code
{
    public class WorldBinding : MonoBehaviour {
        /// <summary>
        /// The prefix is the GameObject's name, not a separate field.
        /// </summary>
        public string prefix => name;
        public string label;
        public Sprite background;

        public Color levelButtonColor;
        public Color levelButtonOutlineColor => useCustomOutlineColor ?
            customOutlineColor : levelButtonColor.modifyBrightness(f => f * 0.3f);
        public Color lockColor => useCustomLockColor ? customLockColor : levelButtonColor;
        public Color LBTextColor => useCustomLBTextColor ? customLBTextColor : levelButtonColor;

        public Color customOutlineColor = Color.white;
        public Color customLockColor = Color.white;
        public Color customLBTextColor = Color.white;

        public Sprite levelButtonImage;
        public Color worldTextColor;
        public Color  worldTextOutline;
        public Color  finishColor = Color.white;

        public bool useCustomOutlineColor;
        public bool useCustomLockColor;
        public bool useCustomLBTextColor;

        public Sprite worldButton;
        public Sprite playIcon;
        public Sprite lockIcon;
        /// <summary>
        /// The Header only labels the following field in the Inspector.
        /// </summary>
        [Header("Optional")]
        public Sprite lockIconLevelSelect;

        public Ferr2DT_TerrainMaterial terrain;

        public float cameraY = 0f;
        public float carZ = 0f;
        public float gravity = -15f;

        public string androidSKU;

        public bool advancedMode = false;

        public CarSprites[] cars;
        public BaseCar customCar;

        public float initialCameraZoom = -28.3f;
        public float cameraSpeedZoom = 0.3f;
        public float cameraZoomChangeSpeed = 5f;
        public float cameraMoveChangeSpeed = 100000f;
    }
}
