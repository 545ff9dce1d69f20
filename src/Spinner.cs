using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace QuotaRoulette;

// spinner::: what's turning right now (`Current`), and settling it once its time is up.
/// <summary>one spin, drawn: where it starts, where it's coasting to, and how long the coasting takes</summary>
internal static class Spinner
{
    private static SpinMsg _s;
    private static float _start;

    internal static bool Active  => _s != null;
    internal static SpinMsg Current => _s;

    /// <summary>starts turning this spin from now, and tells the wheel</summary>
    internal static void Begin(SpinMsg s) { _s = s; _start = Time.time; Wheel.OnSpinStart(s); }
    internal static void Clear() { _s = null; }

    /// <summary>where the needle is right now, and how fast it's moving (for a tick as it passes each divider)</summary>
    internal static float Angle(out float speed01)
    {
        speed01 = 0f;
        if (_s == null) return Wheel.Angle;
        // Seconds is floored at 0.1 so a zero duration can't divide by zero; u runs from 0 to 1.
        float u = Mathf.Clamp01((Time.time - _start) / Mathf.Max(0.1f, _s.Seconds));
        float ease = 1f - u, inv = ease * ease * ease;                       // cubic ease-out
        speed01 = ease * ease;                                               // > 0 while still coasting
        // Halfway through the time, ease is 0.5 and inv is 0.125, so the wheel is 87.5% of the way
        // there and speed01 is 0.25.
        return _s.From + (_s.To - _s.From) * (1f - inv);
    }

    /// <summary>one frame of it: once the spin's time is up, the wheel, the sale and the host are told it's over</summary>
    internal static void Tick()
    {
        if (_s == null || Time.time - _start < _s.Seconds) return;
        // Cleared before the callbacks, so Active is already false while they run and when the
        // host sends the view.
        var s = _s; _s = null;
        Wheel.OnSpinEnd(s);
        Sale.OnSpinEnd(s);
        Host.Finish(s);
    }
}
