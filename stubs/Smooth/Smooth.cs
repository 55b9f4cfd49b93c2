// Stand-in for the pooling library: a pool that reuses released items, and a handle that releases on Dispose.
using System;
using System.Collections.Generic;
using Smooth.Dispose;

namespace Smooth.Pools {
  public class Pool<T> {
    readonly Func<T> create;
    readonly Action<T> reset;
    readonly Stack<T> free = new Stack<T>();
    public Pool(Func<T> create, Action<T> reset) { this.create = create; this.reset = reset; }
    public T Borrow() => free.Count > 0 ? free.Pop() : create();
    public void Release(T item) { reset(item); free.Push(item); }
    public Disposable<T> BorrowDisposable() => new Disposable<T>(Borrow(), Release);
  }
}

namespace Smooth.Dispose {
  public class Disposable<T> : IDisposable {
    public readonly T value;
    readonly Action<T> release;
    public Disposable(T value, Action<T> release) { this.value = value; this.release = release; }
    public void Dispose() => release(value);
  }
}

namespace Smooth.Algebraics { }
