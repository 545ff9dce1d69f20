using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuotaRoulette.Tests;

/// <summary>each test starts from the defaults: the settings, no pinned outcome, no sale, nothing heard from a host</summary>
public abstract class Fresh
{
    protected Fresh()
    {
        // any setting a test changes, such as SpinsPerQuota set to 2, is put back here, so it
        // cannot carry into the next test.
        foreach (var f in typeof(Plugin).GetFields(BindingFlags.Public | BindingFlags.Static))
            if (f.GetValue(null) is ConfigEntryBase e) e.BoxedValue = e.DefaultValue;
        Host.Forced = -1; Sale.Clear(); View.Current = new();
    }

    protected static CustomMessagingManager Messages => NetworkManager.Singleton.CustomMessagingManager;
    protected static int Credits => Game.Terminal.groupCredits;
    /// <summary>
    /// the sign text is a private static on Wheel, so it is read by reflection.
    /// </summary>
    protected static string Sign => (string)typeof(Wheel).GetField("_statusText", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>what a run printed: the log, the tips and the camera shakes</summary>
    protected static string Printed(Action run)
    {
        // the finally restores the real Console even when the run throws, so later tests still
        // print normally.
        var was = Console.Out; var w = new StringWriter(); Console.SetOut(w);
        try { run(); } finally { Console.SetOut(was); }
        return w.ToString();
    }

    /// <summary>E pressed with the outcome pinned, and frames until it has landed</summary>
    private protected static void Spin(InteractTrigger wheel, Kind kind) { Host.Forced = (byte)kind; Game.PressE(wheel); Land(); }
    /// <summary>
    /// this runs frames for 10% longer than the configured spin plus half a second, so the wheel
    /// has stopped and paid out before the test checks.
    /// </summary>
    protected static void Land() => Game.Frames(Plugin.SpinSeconds.Value * 1.1f + 0.5f);
}

public class Jobs : Fresh
{
    [Fact]
    public void Loading_binds_the_settings_reads_the_art_patches_the_game_and_hooks_the_scene()
    {
        Game.Lobby();
        Assert.Equal(10, Plugin.StakePercent.Value);
        Assert.Equal(1, Art.Face.width);
        Assert.Equal(2205, Art.Bust.samples);
        Assert.Contains(AccessTools.Method(typeof(Terminal), nameof(Terminal.SetItemSales)), Harmony.GetAllPatchedMethods());
        Assert.NotNull(Game.Company());
    }

    [Fact]
    public void The_wheel_stands_beside_the_counter_past_an_obstacle_or_at_the_manual_spot()
    {
        Game.Lobby(); Game.Company();
        var first = Wheel.Root.transform.position;              // 2.5 m out from the counter, 4 m along
        Assert.Equal(new[] { 2.5f, 0f, 4f }, new[] { first.x, first.y, first.z });
        var rim = Wheel.Root.GetComponentsInChildren<MeshFilter>(true).Single(f => f.gameObject.name == "Rim").sharedMesh;
        var (v, n, t) = (rim.vertices, rim.normals, rim.triangles);  // each triangle faces out of the tube, inner wall too
        for (int i = 0; i < t.Length; i += 3)
            Assert.True(Vector3.Dot(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]), n[t[i]]) > 0);
        // a fresh lobby is given a point one unit above the first spot, and the wheel must then
        // stand more than a metre away from it.
        Game.Lobby(); Game.Company(first + Vector3.up);
        Assert.True(Vector3.Distance(first, Wheel.Root.transform.position) > 1f);
        // the manual spot is set while the wheel already stands, and the wheel is at that spot to
        // within 0.01 with no new lobby in between.
        Plugin.PlaceOut.Value = 3f; Plugin.PlaceAlong.Value = -5f; Plugin.ManualPlacement.Value = true;
        Assert.True(Vector3.Distance(new Vector3(3, 0, -5), Wheel.Root.transform.position) < 0.01f);
    }

    [Fact]
    public void A_spin_takes_the_stake_and_pays_the_result_once_it_lands()
    {
        Game.Lobby(); var wheel = Game.Company();
        Host.Forced = (byte)Kind.Double;
        Game.PressE(wheel);
        Assert.Equal(900, Credits);                              // 10% of the 1000 fulfilled
        Land();
        // the 900 left after the stake, plus the 200 that x2 returns on a stake of 100, gives
        // 1100.
        Assert.Equal(1100, Credits);
        Assert.Equal("x2! +$200", Sign);
        // the negated angle, wrapped into 0 to 360 and divided by 22.5, picks one of 16 divisions;
        // an angle of -30 wraps to 30, which is division 1.
        Assert.Equal(Kind.Double, Outcomes.Layout[Mathf.FloorToInt(Mathf.Repeat(-Wheel.Angle, 360f) / 22.5f)]);
    }

    [Fact]
    public void A_free_item_is_spawned_at_the_wheel_or_the_stake_comes_back()
    {
        Plugin.SpinsPerQuota.Value = 2;
        Game.Lobby(); var wheel = Game.Company();
        Spin(wheel, Kind.Item);
        // the free item is the only spawned network object in the scene.
        var item = UnityEngine.Object.FindObjectsOfType<NetworkObject>().Single(n => n.IsSpawned);
        Assert.True(Vector3.Distance(item.transform.position, Wheel.Root.transform.position) < 2f);
        Assert.Contains(Game.Terminal.buyableItemsList, i => item.gameObject.name == i.itemName + "(Clone)" && i.creditsWorth <= 100);
        // an item win keeps the 100 stake.
        Assert.Equal(900, Credits);
        // with a price cap of 0 no item qualifies, so the stake is refunded and the credits stay
        // at 900.
        Plugin.FreeItemMaxPrice.Value = 0;
        Spin(wheel, Kind.Item);
        Assert.Equal(900, Credits);
        Assert.Equal("NO STOCK: $100 BACK", Sign);
    }

    [Fact]
    public void A_scare_growls_at_the_counter_or_else_plays_the_bust_and_shakes_the_camera()
    {
        Plugin.SpinsPerQuota.Value = 2;
        Game.Lobby(); var wheel = Game.Company();
        Assert.DoesNotContain("camera shake", Printed(() => Spin(wheel, Kind.Scare)));
        // the first scare plays one desk sound and no shake.
        Assert.Single(Game.Desk.deskAudio.played);
        Plugin.ScareGrowl.Value = false;
        Assert.Contains("[camera shake] Big", Printed(() => Spin(wheel, Kind.Scare)));
        // with the growl off, the scare shakes the camera and adds no second desk sound.
        Assert.Single(Game.Desk.deskAudio.played);
        // two lost stakes of 100 each leave 800.
        Assert.Equal(800, Credits);
    }

    [Fact]
    public void A_refused_spin_tells_the_asker_why_and_the_prompt_and_sign_show_it()
    {
        Game.Lobby(); var wheel = Game.Company();
        // adding id 1 makes the host believe a client is connected.
        NetworkManager.Singleton.ConnectedClientsIds.Add(1);
        Game.Terminal.groupCredits = 10;
        Game.Frames(10f);                                        // past any earlier result on the sign
        Assert.False(wheel.interactable);
        Assert.Equal("Needs 50 credits to stake", wheel.disabledHoverTip);
        Assert.Equal("STAKE $50 TO SPIN", Sign);
        // a client whose prompt was behind asks anyway; the answer goes to it alone
        using (var w = new FastBufferWriter(64, Allocator.Temp)) { w.WriteValueSafe("Client"); Messages.Receive("QuotaRoulette.Ask", 1, w.ToArray()); }
        var no = Messages.Outbox.Single(m => m.name == "QuotaRoulette.No");
        Assert.Equal(1ul, no.to);
        Assert.Equal(10, Credits);
        Game.Lobby(host: false); Game.Company();
        // the client prints the refusal it was sent from the host, id 0.
        Assert.Contains("Quota Roulette: Needs 50 credits to stake", Printed(() => Messages.Receive(no.name, 0, no.bytes)));
    }

    [Fact]
    public void A_client_turns_its_wheel_with_the_hosts_spin_and_shows_the_hosts_state()
    {
        Game.Lobby(); var wheel = Game.Company();
        NetworkManager.Singleton.ConnectedClientsIds.Add(1);
        Host.Forced = (byte)Kind.Even;
        Game.PressE(wheel);
        var to = Spinner.Current.To;
        var sent = Messages.Outbox.ToList();                     // a view at once, then the spin and the view after it
        // every message went to the one client and none back to the host.
        Assert.All(sent, m => Assert.Equal(1ul, m.to));
        Game.Lobby(host: false); var theirs = Game.Company();
        // the client replays the host's messages in order, as coming from id 0.
        foreach (var (name, _, bytes) in sent) Messages.Receive(name, 0, bytes);
        Game.Frames(0.1f);
        Assert.True(View.Current.Known && View.Current.Spinning);
        Assert.Equal("Spinning...", theirs.disabledHoverTip);
        Assert.Equal("SPINNING...", Sign);
        Land();
        Assert.Equal(to, Wheel.Angle);
        Assert.Equal("EVEN: $100 BACK", Sign);
        Assert.Equal(1000, Credits);                             // only the host pays
    }
}
