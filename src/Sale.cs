using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace QuotaRoulette;

// sale::: a store-wide cut won on the wheel, laid over the store's own sale percentages and counted down by days.
/// <summary>counts down the days a Sale cut has left, and the percentage to knock off, on top of the store's own sales</summary>
internal static class Sale
{
    static int _percent, _daysLeft;
    static int[] _base;

    internal static bool On => _percent > 0;

    internal static void OnSpinEnd(SpinMsg s)
    {
        if (s.Kind != Kind.Sale || s.SalePercent <= 0) return;
        var t = Host.Terminal; if (t == null || t.itemSalesPercentages == null) return;
        // The snapshot is only taken on the first win; a later win keeps that earlier snapshot.
        if (_base == null) _base = (int[])t.itemSalesPercentages.Clone();    // whatever the store said about itself before the first of them
        // A second win keeps the bigger of the two cuts and resets the count to one day.
        _percent = Mathf.Max(_percent, s.SalePercent); _daysLeft = 1;
        Lay(t);
    }

    /// <summary>caps every item's price percentage at what the cut leaves</summary>
    private static void Lay(Terminal t)
    {
        int keep = 100 - _percent;
        // This caps the percentage: a 30% cut leaves 70, and an item the store already has at 50
        // stays at 50.
        for (int i = 0; i < t.itemSalesPercentages.Length; i++) t.itemSalesPercentages[i] = Mathf.Min(t.itemSalesPercentages[i], keep);
    }

    /// <summary>Before a day's listing's put together: puts the store's own percentages back. Once no days are left, the cut is cleared</summary>
    internal static void Before(Terminal t)
    {
        if (!On) return;
        if (_base != null && t.itemSalesPercentages != null && _base.Length == t.itemSalesPercentages.Length) _base.CopyTo(t.itemSalesPercentages, 0);
        // The store's own values are restored first, so they're back in place when the cut is
        // cleared.
        if (_daysLeft <= 0) Clear();
    }

    /// <summary>And after: counts the day off, and re-lays the cut over whatever the store came out with</summary>
    internal static void After(Terminal t)
    {
        if (!On || _daysLeft <= 0 || t.itemSalesPercentages == null) return;
        // The store's fresh percentages become the base that the next Before restores.
        _base = (int[])t.itemSalesPercentages.Clone();
        // With one day, the listing after the win gets the cut, then the next Before restores the
        // base and clears it.
        _daysLeft--;
        Lay(t);
    }

    internal static void Clear() { _percent = 0; _daysLeft = 0; _base = null; }
}
