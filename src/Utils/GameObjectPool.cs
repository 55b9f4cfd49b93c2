/*
 * Reuses GameObjects or components through a Smooth pool. borrow and BorrowDisposable take an item
 * from the pool, activate it and run onBorrow. release runs onRelease, deactivates the item and
 * parents it under the holder, keeping its local transform values.
 */
using System;
using Smooth.Dispose;
using Smooth.Pools;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Utils {
  /// <summary>
  /// Borrowed objects are shown; released ones are hidden under a holder object that survives scene
  /// loads, and reused.
  /// </summary>
  public class GameObjectPool<T> where T : Object {
    readonly Pool<T> pool;
    readonly Action<T> onBorrow;

    public GameObjectPool(string name, Func<T> create, Action<T> onBorrow, Action<T> onRelease) {
      var holder = new GameObject(name);
      Object.DontDestroyOnLoad(holder);
      this.onBorrow = onBorrow;
      // onRelease runs before the item is hidden and moved under the holder.
      pool = new Pool<T>(create, obj => {
        onRelease(obj);
        go(obj).SetActive(false);
        go(obj).transform.SetParent(holder.transform, false);
      });
    }

    /// <summary>
    /// T must be a GameObject or a Component; any other Object type makes the cast null, and
    /// reading gameObject then throws.
    /// </summary>
    static GameObject go(T obj) => obj as GameObject ?? (obj as Component).gameObject;

    T shown(T obj) {
      go(obj).SetActive(true);
      onBorrow(obj);
      return obj;
    }

    public T borrow() => shown(pool.Borrow());

    public void release(T obj) { pool.Release(obj); }

    public Disposable<T> BorrowDisposable() {
      var d = pool.BorrowDisposable();
      shown(d.value);
      return d;
    }
  }
}
