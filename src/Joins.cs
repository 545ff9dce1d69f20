using System;
using HarmonyLib;

namespace QuotaRoulette;

// joins::: where the game's own calls reach the plug-in, patched with Harmony: lobby start, the save, the day's store listing and the host's chat commands.
[HarmonyPatch]
internal static class Joins
{
    /// <summary>on the host and every client: no spin is left from an earlier game, and the host reads its count</summary>
    [HarmonyPostfix, HarmonyPatch(typeof(StartOfRound), "Start")]
    static void LobbyStart() { Net.Register(); Spinner.Clear(); Host.Load(); }

    [HarmonyPostfix, HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.SaveGame))]
    static void Saved(GameNetworkManager __instance) => Host.Save(__instance);

    /// <summary>the count in memory starts again from the wiped save</summary>
    [HarmonyPostfix, HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.ResetSavedGameValues))]
    static void Wiped(GameNetworkManager __instance) { Host.Save(__instance, wipe: true); Host.Load(); }

    [HarmonyPrefix, HarmonyPatch(typeof(Terminal), nameof(Terminal.SetItemSales))]
    static void BeforeListing(Terminal __instance) => Sale.Before(__instance);

    [HarmonyPostfix, HarmonyPatch(typeof(Terminal), nameof(Terminal.SetItemSales))]
    static void AfterListing(Terminal __instance) => Sale.After(__instance);

    /// <summary>a host command is answered in the wheel's tip and kept out of the chat; any other line goes on as before</summary>
    [HarmonyPrefix, HarmonyPatch(typeof(HUDManager), nameof(HUDManager.AddTextToChatOnServer))]
    static bool Chat(string chatMessage)
    {
        var reply = Command(chatMessage);
        if (reply == null) return true;
        Wheel.Refused(reply);
        return false;
    }

    /// <summary>"/roulette test", "/roulette reset", "/roulette force NAME" or "/roulette force" to unpin; null when it's not the host's command</summary>
    static string Command(string line)
    {
        var w = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length < 2 || !w[0].Equals("/roulette", StringComparison.OrdinalIgnoreCase)) return null;
        switch (w[1].ToLowerInvariant())
        {
            case "test": return Host.TestSpin();
            case "reset": return Host.ResetSpins();
            case "force" when Net.IsHost:
                if (w.Length < 3) { Host.Forced = -1; return "next spin left to chance"; }
                if (!Enum.TryParse(w[2], true, out Kind k) || !Enum.IsDefined(typeof(Kind), k)) return "no outcome called " + w[2];
                Host.Forced = (byte)k;
                return "next spin: " + Outcomes.Labels[(byte)k];
            default: return null;
        }
    }
}
