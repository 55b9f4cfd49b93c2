// Stand-in for the utility library's reactive values: observables, subjects and reactive references.
using System;
using System.Collections.Generic;

namespace com.tinylabproductions.TLPLib.Reactive {
  public interface ISubscription { void unsubscribe(); }
  // map, filter and join are members, so callers need no import of this namespace to use them.
  public interface IObservable<A> {
    ISubscription subscribe(Action<A> onChange);
    IObservable<B> map<B>(Func<A, B> f) => new AnonObservable<B>(g => subscribe(a => g(f(a))));
    IObservable<A> filter(Func<A, bool> p) => new AnonObservable<A>(g => subscribe(a => { if (p(a)) g(a); }));
    IObservable<A> join(IObservable<A> other) => new AnonObservable<A>(g => {
      var s1 = subscribe(g);
      var s2 = other.subscribe(g);
      return new Subscription(() => { s1.unsubscribe(); s2.unsubscribe(); });
    });
  }
  public interface Val<A> { A read { get; } void write(A a); }

  class Subscription : ISubscription {
    Action onUnsubscribe;
    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }
    public void unsubscribe() { onUnsubscribe?.Invoke(); onUnsubscribe = null; }
  }

  class AnonObservable<A> : IObservable<A> {
    readonly Func<Action<A>, ISubscription> onSubscribe;
    public AnonObservable(Func<Action<A>, ISubscription> onSubscribe) { this.onSubscribe = onSubscribe; }
    public ISubscription subscribe(Action<A> onChange) => onSubscribe(onChange);
  }

  public class Observable<A> : IObservable<A> {
    readonly List<Action<A>> subscribers = new List<Action<A>>();
    public virtual ISubscription subscribe(Action<A> onChange) {
      subscribers.Add(onChange);
      return new Subscription(() => subscribers.Remove(onChange));
    }
    protected void emit(A a) { foreach (var f in subscribers.ToArray()) f(a); }
    internal void clear() => subscribers.Clear();
  }

  public class Subject<A> : Observable<A> { public void push(A a) => emit(a); }

  public class RxRef<A> : Observable<A> {
    A _value;
    public RxRef(A value) { _value = value; }
    public A value {
      get => _value;
      set { if (EqualityComparer<A>.Default.Equals(_value, value)) return; _value = value; emit(value); }
    }
    public override ISubscription subscribe(Action<A> onChange) {
      var sub = base.subscribe(onChange);
      onChange(_value);
      return sub;
    }
  }

  public static class ValExts {
    public static RxRef<A> toRxRef<A>(this Val<A> v) {
      var r = new RxRef<A>(v.read);
      r.subscribe(a => { if (!EqualityComparer<A>.Default.Equals(a, v.read)) v.write(a); });
      return r;
    }
  }
}
