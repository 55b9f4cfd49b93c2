// Stand-in for the utility library's functional types: Option, tuples, Unit and helpers.
using System;

namespace com.tinylabproductions.TLPLib.Functional {
  public struct Unit { }

  public readonly struct Option<A> {
    readonly A value;
    public readonly bool isDefined;
    public Option(A value) { this.value = value; isDefined = true; }
    public A get => isDefined ? value : throw new InvalidOperationException("get on an empty Option");
    public A getOrElse(A orElse) => isDefined ? value : orElse;
    public void each(Action<A> f) { if (isDefined) f(value); }
    public override string ToString() => isDefined ? $"Some({value})" : "None";
  }

  public record Tpl<A, B>(A _1, B _2);
  public record Tpl<A, B, C, D>(A _1, B _2, C _3, D _4);
  public readonly record struct TryResult(Option<Exception> exception);

  public static class F {
    public static readonly Unit unit = new Unit();
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => default;
    public static Option<A> opt<A>(A a) => a is null || (a is UnityEngine.Object o && !o) ? default : new Option<A>(a);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static Tpl<A, B, C, D> t<A, B, C, D>(A a, B b, C c, D d) => new Tpl<A, B, C, D>(a, b, c, d);
    public static TryResult doTry(Action f) {
      try { f(); return new TryResult(none<Exception>()); }
      catch (Exception e) { return new TryResult(some(e)); }
    }
  }

  public static class BoolExts {
    public static Option<A> opt<A>(this bool b, Func<A> f) => b ? new Option<A>(f()) : default;
  }
}
