// Stand-in for the touch input library: the game names this namespace but takes nothing from it.
namespace TouchScript.Gestures.UI { }
