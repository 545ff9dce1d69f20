using System;
using System.Linq;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace QuotaRoulette;

// host::: the host's side of the wheel: whether a spin is allowed, the stake, the roll, paying out, spawning the item, and the spins used per quota.
// everything here runs on the host only; a client never holds money, so it can't be cheated, and never writes a save.
internal static class Host
{
    const string SaveKey = "QuotaRoulette.Spins";
    internal static int QuotaIndex = -1, Used;                            // the quota the spins were counted against, and how many were used in it
    internal static int Forced = -1;                                      // pinning the next spin: -1 to leave it to chance, or the outcome's byte

    /// <summary>the wheel's state as the clients are shown it</summary>
    internal static View MakeView() => new()
    { Known = true, Enabled = Plugin.Enabled.Value, NeedQuotaMet = Plugin.NeedQuotaMet.Value,
      Spinning = Spinner.Active, SpinsLeft = SpinsLeft, StakePercent = Plugin.StakePercent.Value,
      MinStake = Plugin.MinStake.Value, MaxStake = Mathf.Max(Plugin.MinStake.Value, Plugin.MaxStake.Value) };
    /// <summary>the stake: a percentage of the quota fulfilled, clamped between the minimum and maximum, and never more than the group's credits</summary>
    internal static int Stake(View v) { var t = TimeOfDay.Instance; return Mathf.Min(Mathf.Clamp(Mathf.RoundToInt((t != null ? t.quotaFulfilled : 0) * v.StakePercent / 100f), v.MinStake, Mathf.Max(v.MinStake, v.MaxStake)), Mathf.Max(0, Credits)); }

    static int ThisQuota => TimeOfDay.Instance != null ? TimeOfDay.Instance.timesFulfilledQuota : 0;
    /// <summary>
    /// Used only counts while QuotaIndex matches, so a new quota gives the full allowance without
    /// Used being reset. For example, with 2 per quota and 1 used this quota, 1 is left.
    /// </summary>
    internal static int SpinsLeft => Mathf.Max(0, Plugin.SpinsPerQuota.Value - (QuotaIndex == ThisQuota ? Used : 0));
    static bool _freeNext;                                                // the host's own test spin, doesn't take one's place
    static Terminal _terminal;
    /// <summary>
    /// Found once and kept; a destroyed terminal compares null in Unity and is searched for again.
    /// </summary>
    internal static Terminal Terminal => _terminal != null ? _terminal : (_terminal = UnityEngine.Object.FindObjectOfType<Terminal>());
    internal static int Credits => Terminal != null ? Terminal.groupCredits : 0;

    /// <summary>why this one can't be spun, which is what the menu shows and what a stopped one's told (null: it can)</summary>
    internal static string WhyNot(View v, bool free = false)
    {
        // A free spin skips this switch and every check after Spinning: the allowance, the quota
        // and the credits.
        if (!v.Enabled && !free) return "The wheel is switched off";
        if (v.Spinning || Spinner.Active) return "Spinning...";
        if (free) return null;
        if (v.SpinsLeft <= 0) return "Already spun this quota";
        var t = TimeOfDay.Instance;
        if (v.NeedQuotaMet && t != null && t.quotaFulfilled < t.profitQuota) return "Meet the quota first (" + t.quotaFulfilled + "/" + t.profitQuota + ")";
        if (Credits < v.MinStake) return "Needs " + v.MinStake + " credits to stake";
        return null;
    }

    // -- spinning ------------------------------------------------------------------

    internal static void Ask(ulong sender, string who)
    {
        if (!Net.IsHost) return;
        bool free = _freeNext;
        var why = WhyNot(MakeView(), free);
        if (why != null) { Net.SendNo(sender, why); return; }
        _freeNext = false;
        // A new quota starts its count at zero before this spin is counted.
        if (QuotaIndex != ThisQuota) { QuotaIndex = ThisQuota; Used = 0; }
        if (!free) Used++;

        // For example, 1000 fulfilled at 10% is 100; between a 50 minimum and a 500 maximum it
        // stays 100, and with only 80 credits it drops to 80.
        int bet = Stake(MakeView());
        // The stake is taken now; any payout only comes back in Finish, once the wheel stops.
        SetCredits(Credits - bet);
        int seg = Roll();
        var kind = Outcomes.Layout[seg];
        var s = new SpinMsg { From = Wheel.Angle, Segment = seg, Stake = bet, Test = free, Who = who ?? "",
            Seconds = Plugin.SpinSeconds.Value * UnityEngine.Random.Range(0.9f, 1.1f),
            // a Sale divider carries the configured cut, stamped on the spin so every screen agrees
            SalePercent = kind == Kind.Sale ? Plugin.SalePercent.Value : 0,
            Growl = Plugin.ScareGrowl.Value };
        // come round several times before stopping, somewhere inside the division, away from its edges
        s.To = Outcomes.StopAngle(s.From, seg, UnityEngine.Random.Range(0.18f, 0.82f), UnityEngine.Random.Range(4, 7));
        s.Payout = Outcomes.Payout(kind, bet);
        // With no eligible item the payout is the stake, so the stake comes back. _item is held
        // until Finish spawns it.
        if (kind == Kind.Item) { _item = PickItem(); if (_item < 0) s.Payout = bet; else s.ItemName = Terminal.buyableItemsList[_item].itemName; }
        Plugin.Log.LogInfo("Quota Roulette: " + who + " spun for " + bet + ": " + Outcomes.Labels[(byte)kind] + " (segment " + seg + "), pays " + s.Payout + (s.ItemName != "" ? ", item " + s.ItemName : "") + (free ? " [test]" : ""));
        // Kept so Finish pays only this spin object, and only once.
        _pending = s;
        Net.SendSpin(s);
        Net.SendView();
    }

    /// <summary>which division the wheel stops on: at random, unless the next one was pinned (a random one of its divisions where there's several); the pin is used once, whether or not the outcome is on the wheel</summary>
    private static int Roll()
    {
        if (Forced >= 0)
        {
            // Forced is compared against each division's byte value.
            var forcedOn = Enumerable.Range(0, Outcomes.Layout.Length).Where(i => (byte)Outcomes.Layout[i] == Forced).ToArray();
            Forced = -1;
            if (forcedOn.Length > 0) return forcedOn[UnityEngine.Random.Range(0, forcedOn.Length)];
        }
        return UnityEngine.Random.Range(0, Outcomes.Layout.Length);
    }

    /// <summary>the spin's landed: the host pays what's owed and spawns the item, if there is one</summary>
    internal static void Finish(SpinMsg s)
    {
        // Nothing is paid unless this is the host and s is the very object held in _pending.
        if (!Net.IsHost || s != _pending) return;
        _pending = null;
        // The payout is added to the credits as they are when the spin lands, not to the pre-spin
        // total.
        if (s.Payout > 0) SetCredits(Credits + s.Payout);
        if (s.Kind == Kind.Item && _item >= 0) SpawnItem(_item);
        _item = -1;
        Net.SendView();
    }

    internal static void SetCredits(int value)
    {
        var t = Terminal; if (t == null) return;
        // Never below zero; the ClientRpc gives every client the new total, with the dropship
        // count passed through unchanged.
        value = Mathf.Max(0, value);
        t.groupCredits = value;
        t.SyncGroupCreditsClientRpc(value, t.numberOfItemsInDropship);
    }

    static int _item = -1;
    static SpinMsg _pending;

    // a random store item that has a prefab and costs more than nothing but no more than the configured maximum
    static int PickItem()
    {
        var t = Terminal; if (t == null || t.buyableItemsList == null) return -1;
        var ok = Enumerable.Range(0, t.buyableItemsList.Length).Where(i =>
        {
            var it = t.buyableItemsList[i];
            return it != null && it.spawnPrefab != null && it.creditsWorth > 0 && it.creditsWorth <= Plugin.FreeItemMaxPrice.Value;
        }).ToArray();
        return ok.Length > 0 ? ok[UnityEngine.Random.Range(0, ok.Length)] : -1;
    }

    /// <summary>the host spawns the item at the wheel's drop point and spawns it on the network, so it's there for all of them</summary>
    static void SpawnItem(int index)
    {
        var t = Terminal; var start = StartOfRound.Instance; if (t == null || start == null) return;
        var item = t.buyableItemsList[index]; var p = Wheel.DropPoint;
        var go = UnityEngine.Object.Instantiate(item.spawnPrefab, p, UnityEngine.Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), start.propsContainer);
        var g = go.GetComponent<GrabbableObject>(); if (g != null) g.fallTime = 0f;
        // Spawn is what makes it exist on the clients too; without it only the host would have it.
        go.GetComponent<NetworkObject>().Spawn();
    }

    // -- host commands ---------------------------------------------------------------

    /// <summary>a host spin that doesn't count against the per-quota allowance: confirms, or says why there isn't one</summary>
    internal static string TestSpin()
    {
        if (!Net.IsHost) return null;
        var why = WhyNot(MakeView(), free: true); if (why != null) return why;
        if (!Wheel.Built) return "go to the Company first";
        // Set just before Ask, which reads it and clears it. Sender 0 is the host's own client id
        // in Netcode.
        _freeNext = true;
        Ask(0, LocalName());
        return "test spin";
    }

    /// <summary>host only: clears the spins used this quota</summary>
    internal static string ResetSpins()
    {
        if (!Net.IsHost) return null;
        Used = 0; QuotaIndex = ThisQuota;
        Net.SendView();
        return "spins this quota reset";
    }

    internal static string LocalName() { var p = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null; return p != null ? p.playerUsername : ""; }

    // -- save ----------------------------------------------------------------------
    // the host's own to keep: the spins used against a quota

    // the one every read and write runs through: never the challenge save
    static bool SaveAllowed(GameNetworkManager g) => g != null && g.currentSaveFileName != "LCChallengeFile";

    internal static void Load()
    {
        // Reset before the host check, so a client or a challenge save starts with nothing
        // counted.
        var g = GameNetworkManager.Instance; QuotaIndex = -1; Used = 0;
        if (!Net.IsHost || !SaveAllowed(g)) return;
        // Stored as "quota:used", e.g. "3:1"; anything that doesn't split into two numbers, a
        // wiped save included, leaves -1 and 0.
        var parts = ES3.Load(SaveKey, g.currentSaveFileName, "").Split(':');
        if (parts.Length == 2 && int.TryParse(parts[0], out int q) && int.TryParse(parts[1], out int u)) { QuotaIndex = q; Used = u; }
    }

    internal static void Save(GameNetworkManager g, bool wipe = false)
    {
        // Only the hosting game writes, and never to the challenge file.
        if (!g.isHostingGame || !SaveAllowed(g)) return;
        ES3.Save(SaveKey, wipe ? "" : QuotaIndex + ":" + Used, g.currentSaveFileName);
    }
}
