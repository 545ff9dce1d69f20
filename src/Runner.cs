using System;
using UnityEngine;

namespace QuotaRoulette;

// runner::: the one object kept across scenes whose Update drives the spin and the wheel every frame.
internal class Runner : MonoBehaviour
{
    static Runner _it;

    /// <summary>made once, the first time a scene loads; a destroyed one compares null and is made again</summary>
    internal static void Ensure()
    {
        if (_it != null) return;
        var go = new GameObject("QuotaRoulette.Runner");
        DontDestroyOnLoad(go);
        _it = go.AddComponent<Runner>();
    }

    void Update()
    {
        // A broken wheel comes down once instead of throwing every frame.
        try { Spinner.Tick(); Wheel.Tick(); }
        catch (Exception e) { Plugin.Log.LogError("Quota Roulette: the wheel failed: " + e); Wheel.Fail(); }
    }
}
