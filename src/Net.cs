using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;

namespace QuotaRoulette;

// net::: what goes between the host and the clients, as named messages: a client asking to spin, the host's refusal, the spin itself and the wheel's state.

/// <summary>one spin as the host rolled it, the same on every screen</summary>
internal sealed class SpinMsg
{
    internal float From, To, Seconds;
    internal int Segment, Stake, Payout, SalePercent;
    internal bool Test, Growl;
    internal string Who = "", ItemName = "";
    internal Kind Kind => Outcomes.Layout[Segment];
}

/// <summary>the wheel's state as the host last told it: not Known until a client has heard</summary>
internal sealed class View
{
    internal bool Known, Enabled, NeedQuotaMet, Spinning;
    internal int SpinsLeft, StakePercent, MinStake, MaxStake;
    internal static View Current = new();
}

internal static class Net
{
    const string Ask = "QuotaRoulette.Ask", No = "QuotaRoulette.No", Spin = "QuotaRoulette.Spin", State = "QuotaRoulette.View";
    static NetworkManager Nm => NetworkManager.Singleton;

    internal static bool IsHost => Nm != null && Nm.IsHost;

    /// <summary>the handlers, set once the network has started: the host answers asks, a client follows refusals, spins and views</summary>
    internal static void Register()
    {
        var m = Nm?.CustomMessagingManager; if (m == null) return;
        m.RegisterNamedMessageHandler(Ask, (sender, r) => { r.ReadValueSafe(out string who); Host.Ask(sender, who); });
        m.RegisterNamedMessageHandler(No, (_, r) => { r.ReadValueSafe(out string why); Wheel.Refused(why); });
        m.RegisterNamedMessageHandler(Spin, (_, r) => Spinner.Begin(ReadSpin(r)));
        m.RegisterNamedMessageHandler(State, (_, r) => View.Current = ReadView(r));
    }

    /// <summary>the host asks itself; a client asks the host</summary>
    internal static void AskSpin(string who)
    {
        if (IsHost) Host.Ask(Nm.LocalClientId, who);
        else Send(Ask, new[] { NetworkManager.ServerClientId }, w => w.WriteValueSafe(who ?? ""));
    }

    internal static void SendNo(ulong to, string why) => Send(No, new[] { to }, w => w.WriteValueSafe(why));

    /// <summary>the host turns this very spin (Finish pays only the object it holds), and every other client turns a copy</summary>
    internal static void SendSpin(SpinMsg s)
    {
        Spinner.Begin(s);
        Send(Spin, Others, w =>
        {
            w.WriteValueSafe(s.From); w.WriteValueSafe(s.To); w.WriteValueSafe(s.Seconds);
            w.WriteValueSafe(s.Segment); w.WriteValueSafe(s.Stake); w.WriteValueSafe(s.Payout); w.WriteValueSafe(s.SalePercent);
            w.WriteValueSafe(s.Test); w.WriteValueSafe(s.Growl); w.WriteValueSafe(s.Who); w.WriteValueSafe(s.ItemName);
        });
    }

    /// <summary>the host's view to one client, or to all the others</summary>
    internal static void SendView(ulong? to = null)
    {
        var v = Host.MakeView();
        Send(State, to.HasValue ? new[] { to.Value } : Others, w =>
        {
            w.WriteValueSafe(v.Enabled); w.WriteValueSafe(v.NeedQuotaMet); w.WriteValueSafe(v.Spinning);
            w.WriteValueSafe(v.SpinsLeft); w.WriteValueSafe(v.StakePercent); w.WriteValueSafe(v.MinStake); w.WriteValueSafe(v.MaxStake);
        });
    }

    static SpinMsg ReadSpin(FastBufferReader r)
    {
        var s = new SpinMsg();
        r.ReadValueSafe(out s.From); r.ReadValueSafe(out s.To); r.ReadValueSafe(out s.Seconds);
        r.ReadValueSafe(out s.Segment); r.ReadValueSafe(out s.Stake); r.ReadValueSafe(out s.Payout); r.ReadValueSafe(out s.SalePercent);
        r.ReadValueSafe(out s.Test); r.ReadValueSafe(out s.Growl); r.ReadValueSafe(out s.Who); r.ReadValueSafe(out s.ItemName);
        return s;
    }

    static View ReadView(FastBufferReader r)
    {
        var v = new View { Known = true };
        r.ReadValueSafe(out v.Enabled); r.ReadValueSafe(out v.NeedQuotaMet); r.ReadValueSafe(out v.Spinning);
        r.ReadValueSafe(out v.SpinsLeft); r.ReadValueSafe(out v.StakePercent); r.ReadValueSafe(out v.MinStake); r.ReadValueSafe(out v.MaxStake);
        return v;
    }

    static ulong[] Others => Nm.ConnectedClientsIds.Where(id => id != Nm.LocalClientId).ToArray();

    static void Send(string name, IReadOnlyList<ulong> to, Action<FastBufferWriter> write)
    {
        var m = Nm?.CustomMessagingManager; if (m == null || to.Count == 0) return;
        using var w = new FastBufferWriter(256, Allocator.Temp);
        write(w);
        m.SendNamedMessage(name, to, w);
    }
}
