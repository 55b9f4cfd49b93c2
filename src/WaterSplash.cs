/*
 * Static particle bursts for water, mud and smoke, each drawn from its own pool of instances kept
 * across scene loads. init must run first to build the three pools. smoke and splash borrow an
 * instance, move it into place and emit from its ParticleSystem. Each borrowed instance is
 * disposed after a delay.
 */
namespace Assets.Code
{
    using System;
    using Assets.Code.Utils;
    using com.tinylabproductions.TLPLib.Concurrent;
    using Smooth.Dispose;
    using UnityEngine;

    public static class WaterSplash {

        private static GameObjectPool<GameObject>[] pools;

        public static void init(GameObject prefabWater, GameObject prefabMud, GameObject prefabSmoke) {
            pools = new GameObjectPool<GameObject>[3];
            pools[0] = createPool(prefabWater, "Splash pool");
            pools[1] = createPool(prefabMud, "Splash mud pool");
            pools[2] = createPool(prefabSmoke, "Smoke pool");
        }

        private static GameObjectPool<GameObject> createPool(GameObject prefab, string poolName) {
            return new GameObjectPool<GameObject>(poolName, () => {
                var go = UnityEngine.Object.Instantiate(prefab);
                UnityEngine.Object.DontDestroyOnLoad(go);
                return go;
            }, delegate {}, delegate {});
        }

        public static void smoke(Vector3 position) { emitParticles(position, 3, 5); }

        public static void splash(Vector3 position, float strength, int type = 1) {
            var count = Mathf.RoundToInt(strength * 10);
            // Strength is scaled by ten and rounded: 0.5 gives 5 particles, while 0.44 gives 4 and
            // no splash.
            if (count < 5) return;
            emitParticles(position, type, count);
    	}
    	
		private static void emitParticles(Vector3 position, int type, int count)
        {
			Disposable<GameObject> go;
			// Type 1 is water, 2 mud and 3 smoke; any other value logs a warning and emits
			// nothing.
			if(type == 1) {
			    go = pools[0].BorrowDisposable();
			} else if(type == 2) {
				go = pools[1].BorrowDisposable();
			} else if(type == 3) {
				go = pools[2].BorrowDisposable();
			} else {
				com.tinylabproductions.TLPLib.Logger.Log.warn("WaterSplash particle not found");
				return;
			}
			    
			go.value.transform.position = position;
            var ps = go.value.GetComponentInChildren<ParticleSystem>();
            ps.Emit(count);

		    // The delay gives the burst time to play before the borrowed handle is disposed.
		    ASync.WithDelay(5, () => go.Dispose());
        }
    }
}
