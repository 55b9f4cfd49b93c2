// Stand-in for the utility library's futures and delayed actions, run as engine coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.tinylabproductions.TLPLib.Concurrent {
  public class Future<A> {
    bool completed;
    A result;
    List<Action<A>> listeners = new List<Action<A>>();
    public void onSuccess(Action<A> f) { if (completed) f(result); else listeners.Add(f); }
    protected void completeWith(A a) {
      result = a;
      completed = true;
      var ls = listeners;
      listeners = new List<Action<A>>();
      foreach (var f in ls) f(a);
    }
  }

  public class Promise<A> : Future<A> { public void complete(A a) => completeWith(a); }

  public static class Future {
    public static Future<A> successful<A>(A a) { var p = new Promise<A>(); p.complete(a); return p; }
  }

  public static class ASync {
    class Runner : MonoBehaviour { }
    static Runner runner;

    public static void NextFrame(MonoBehaviour behaviour, Action action) =>
      behaviour.StartCoroutine(run(null, action));
    public static void WithDelay(float seconds, MonoBehaviour behaviour, Action action) =>
      behaviour.StartCoroutine(run(new WaitForSeconds(seconds), action));
    public static void WithDelay(float seconds, Action action) {
      if (!runner) {
        var go = new GameObject("ASync runner");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<Runner>();
      }
      WithDelay(seconds, runner, action);
    }
    static IEnumerator run(object wait, Action action) { yield return wait; action(); }
  }
}
