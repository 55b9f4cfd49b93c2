using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.GamePlugins {
  /// <summary>
  /// A component on a world binding; PlayScreen calls init when a level of that world starts.
  /// </summary>
  public class BaseGamePlugin : MonoBehaviour {
    public virtual void init(WorldBinding world, PlayScreen screen) {}
  }
}
