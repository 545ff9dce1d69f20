/*
 * Starts the mod when the loader wakes it: every setting is bound into the static entries, the
 * placement settings are wired to move a standing wheel, Art is loaded, the Harmony patches in
 * this assembly go on and Wheel is hooked to scene loads. Log and the entries are set before the
 * patches and the scene hook, so the code those reach finds them in place.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace QuotaRoulette;

// plugin::: what the loader starts: binds the settings, reads the art, puts the Harmony patches on and hooks the scene loads.
[BepInPlugin(Guid, "Quota Roulette", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    internal const string Guid = "quotaroulette";
    internal static ManualLogSource Log;

    /// <summary>
    /// These are static so any class can read them without the plugin instance; each stays null
    /// until Awake has bound it.
    /// </summary>
    public static ConfigEntry<bool> Enabled, NeedQuotaMet, ScareGrowl, ManualPlacement;
    public static ConfigEntry<int> StakePercent, MinStake, MaxStake, SpinsPerQuota, SalePercent, FreeItemMaxPrice;
    public static ConfigEntry<float> SpinSeconds, PlaceOut, PlaceAlong, PlaceTurn, Volume;

    void Awake()
    {
        Log = Logger;
        // Bind gives the value saved in the config file when there is one; the defaults here only
        // fill a file that lacks the key.
        Enabled          = Config.Bind("Rules", "Enabled", true, "whether the wheel takes spins at all");
        NeedQuotaMet     = Config.Bind("Rules", "NeedQuotaMet", true, "only spin once this quota's been met");
        // the stake: 1000 fulfilled at 10% is 100, kept between the minimum and the maximum
        StakePercent     = Config.Bind("Rules", "StakePercent", 10, "the stake, as a percentage of the quota fulfilled");
        MinStake         = Config.Bind("Rules", "MinStake", 50, "the least a spin stakes");
        MaxStake         = Config.Bind("Rules", "MaxStake", 500, "the most a spin stakes");
        SpinsPerQuota    = Config.Bind("Rules", "SpinsPerQuota", 1, "spins each quota allows");
        SpinSeconds      = Config.Bind("Rules", "SpinSeconds", 6f, "how long the wheel turns, give or take a tenth");
        SalePercent      = Config.Bind("Outcomes", "SalePercent", 30, "the store-wide cut a Sale gives");
        ScareGrowl       = Config.Bind("Outcomes", "ScareGrowl", true, "a Scare plays the counter's own growl where it can");
        FreeItemMaxPrice = Config.Bind("Outcomes", "FreeItemMaxPrice", 100, "the dearest store item a free item can be");
        ManualPlacement  = Config.Bind("Placement", "ManualPlacement", false, "stand the wheel at the spot below instead of searching for one");
        PlaceOut         = Config.Bind("Placement", "PlaceOut", 2.5f, "metres out from the counter");
        PlaceAlong       = Config.Bind("Placement", "PlaceAlong", 4f, "metres along the counter");
        PlaceTurn        = Config.Bind("Placement", "PlaceTurn", 0f, "degrees the wheel turns from facing the room");
        Volume           = Config.Bind("Sound", "Volume", 1f, "the wheel's sounds, 0 to 1");
        // a wheel that stands moves as soon as a placement setting changes
        ManualPlacement.SettingChanged += Replace; PlaceOut.SettingChanged += Replace; PlaceAlong.SettingChanged += Replace; PlaceTurn.SettingChanged += Replace;
        Art.Load();
        // Guid doubles as the Harmony id, and PatchAll applies every patch class found in this
        // assembly.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        SceneManager.sceneLoaded += Wheel.OnSceneLoaded;
        Log.LogInfo("Quota Roulette: loaded.");
    }

    /// <summary>
    /// Adapts the SettingChanged event to Wheel.Replace, dropping sender and args, so a change to
    /// any of the four placement settings moves the wheel.
    /// </summary>
    static void Replace(object sender, System.EventArgs e) => Wheel.Replace();
}
