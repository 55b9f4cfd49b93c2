// Stand-in for the game's ad, billing, analytics and remote-config services: local, printing, never paying.
using System;
using System.Collections.Generic;
using com.tinylabproductions.TLPGame.Offerwalls;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Configuration;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace com.tinylabproductions.TLPGame {
  public class TLPGame {
    public delegate Future<bool> ShowIncentivizedAd();

    static TLPGame _instance;
    static TLPGame() { Host.onReset += () => _instance = null; }
    public static TLPGame instance => _instance ??= new TLPGame();

    public readonly Analytics analytics = new Analytics();
    public readonly Future<Ads> ads = Future.successful(new Ads());
    public readonly Future<TLPOfferwall> offerwall = Future.successful(new TLPOfferwall());
    readonly Promise<RemoteConfig> config = new Promise<RemoteConfig>();
    public Future<RemoteConfig> configuration => config;

    // The host hands in the remote configuration's JSON; without it configuration never completes.
    public static void setConfigJson(string json) => instance.config.complete(new RemoteConfig(new Config(json)));
  }

  public class RemoteConfig {
    public readonly Config underlying;
    public RemoteConfig(Config underlying) { this.underlying = underlying; }
  }

  public class Analytics {
    public readonly List<string> events = new List<string>();
    public void Event(string category, string action, string label = null, long? eventValue = null) {
      var line = $"{category} | {action} | {label} | {eventValue}";
      events.Add(line);
      Console.WriteLine("[analytics] " + line);
    }
  }

  public class Ads {
    public readonly RxRef<Option<TLPGame.ShowIncentivizedAd>> currentIncentivized =
      new RxRef<Option<TLPGame.ShowIncentivizedAd>>(F.some<TLPGame.ShowIncentivizedAd>(show));

    static Future<bool> show() {
      Console.WriteLine("[ads] incentivized ad shown and watched");
      return Future.successful(true);
    }

    public void suicide() {
      currentIncentivized.value = F.none<TLPGame.ShowIncentivizedAd>();
      Console.WriteLine("[ads] ads stopped");
    }
  }

  public static class TLPIAB {
    static readonly Dictionary<string, SimplePurchase> purchases = new Dictionary<string, SimplePurchase>();
    static TLPIAB() { Host.onReset += purchases.Clear; }

    public static SimplePurchase getPurchase(string sku, bool consumable) =>
      purchases.TryGetValue(sku, out var p) ? p : purchases[sku] = new SimplePurchase(sku);

    // For tests only: the billing stand-in itself never marks anything bought.
    public static void markBought(string sku) => getPurchase(sku, false).purchadedVal.value = true;

    public class Details { public string Price; }

    public class SimplePurchase {
      public readonly string sku;
      public readonly RxRef<bool> purchadedVal = new RxRef<bool>(false);
      public readonly RxRef<Option<Details>> details = new RxRef<Option<Details>>(F.none<Details>());
      public SimplePurchase(string sku) { this.sku = sku; }
      public void buy() => Console.WriteLine($"[billing] {sku}: billing answered unpaid");
    }
  }
}

namespace com.tinylabproductions.TLPGame.Offerwalls {
  public class TLPOfferwall {
    public bool isReady => true;
    public void show() => Console.WriteLine("[offerwall] shown");
  }
}
