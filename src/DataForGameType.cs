/*
 * Holds the world bindings and background audio clip for one game type.
 */
using UnityEngine;

namespace Assets.Code {
	public class DataForGameType : MonoBehaviour {
		public WorldBinding[] worlds;
		public AudioClip backgroundAudio;
	}
}
