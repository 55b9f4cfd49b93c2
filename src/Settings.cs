/*
 * Sound and music toggles held as reactive values backed by stored preferences, both defaulting to
 * true; init must run before either is read.
 */
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Reactive;

namespace Assets.Code
{
    internal static class Settings {
        public static RxRef<bool> soundsEnabled, musicEnabled;

        public static void init() {
            soundsEnabled = PrefValue.boolean("sounds-enabled", true).toRxRef();
            musicEnabled = PrefValue.boolean("music-enabled", true).toRxRef();
        }
    }
}
