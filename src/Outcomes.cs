using UnityEngine;

namespace QuotaRoulette;

// outcomes::: what the wheel's face holds: the result of each division, their names, what each pays and where a spin stops.
internal enum Kind : byte { Jackpot, Double, Even, Half, Bust, Item, Sale, Scare }

internal static class Outcomes
{
    /// <summary>the face's 16 divisions, one per 22.5° between the pegs, clockwise from the top</summary>
    internal static readonly Kind[] Layout =
    {
        Kind.Jackpot, Kind.Bust, Kind.Double, Kind.Half, Kind.Even, Kind.Item, Kind.Bust, Kind.Double,
        Kind.Scare, Kind.Half, Kind.Even, Kind.Sale, Kind.Bust, Kind.Double, Kind.Half, Kind.Even,
    };

    /// <summary>each Kind's name, by its byte</summary>
    internal static readonly string[] Labels = { "Jackpot", "x2", "Even", "Half", "Bust", "Free item", "Sale", "Scare" };

    /// <summary>what comes back for the stake: a stake of 100 pays 500 on a jackpot, 200 on x2, 100 on even, 50 on half</summary>
    internal static int Payout(Kind kind, int stake) => kind switch
    {
        Kind.Jackpot => stake * 5,
        Kind.Double => stake * 2,
        Kind.Even => stake,
        Kind.Half => stake / 2,
        _ => 0,
    };

    /// <summary>the results that throw confetti and wink the lights</summary>
    internal static bool Good(Kind kind) => kind is Kind.Jackpot or Kind.Double or Kind.Item or Kind.Sale;

    /// <summary>
    /// the angle, `turns` whole turns on from `from`, at which the needle at the top stands `frac` of
    /// the way through division `seg`. The needle stands over division floor(((-angle) mod 360) / 22.5),
    /// so division 2 halfway through wants -56.25, which is 303.75 on a wheel at rest at 0.
    /// </summary>
    internal static float StopAngle(float from, int seg, float frac, int turns)
    {
        float target = Mathf.Repeat(-(seg + frac) * 22.5f, 360f), start = from + turns * 360f;
        return start + Mathf.Repeat(target - start, 360f);
    }
}
