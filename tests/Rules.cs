/*
 * these tests check the rules in isolation: where a spin stops, why a spin is refused, how large
 * the stake is, and how the WAV reader handles a bad file. They call Outcomes and Host directly
 * with hand-built View values instead of pressing the wheel.
 */
using System;
using System.IO;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace QuotaRoulette.Tests;

public class Rules : Fresh
{
    [Fact]
    public void Every_stop_angle_lands_in_its_division_after_the_whole_turns()
    {
        foreach (float from in new[] { 0f, 123.4f, -500f, 7200f })
        for (int seg = 0; seg < 16; seg++)
        foreach (float frac in new[] { 0.01f, 0.5f, 0.99f })
        {
            // from 0 into division 1 at its middle, the stop must wrap to 33.75, for example
            // 1766.25, which is 4 turns plus 326.25.
            float to = Outcomes.StopAngle(from, seg, frac, 4);
            Assert.Equal(seg, Mathf.FloorToInt(Mathf.Repeat(-to, 360f) / 22.5f));
            // the wheel turns forward through the 4 whole turns requested and less than one turn
            // more.
            Assert.InRange(to - from, 4 * 360f, 5 * 360f);
        }
    }

    [Fact]
    public void WhyNot_refuses_in_order_and_a_free_spin_skips_all_but_spinning()
    {
        Game.Lobby();
        string Why(Action<View> change, bool free = false)
        {
            // this baseline passes every check; each case then breaks one field.
            var v = new View { Enabled = true, NeedQuotaMet = true, SpinsLeft = 1, StakePercent = 10, MinStake = 50, MaxStake = 500 };
            change(v);
            return Host.WhyNot(v, free);
        }
        Assert.Null(Why(_ => { }));
        // the off switch is reported before spinning when both hold.
        Assert.Equal("The wheel is switched off", Why(v => { v.Enabled = false; v.Spinning = true; }));
        Assert.Equal("Spinning...", Why(v => v.Spinning = true, free: true));
        Assert.Null(Why(v => { v.Enabled = false; v.SpinsLeft = 0; }, free: true));
        Assert.Equal("Already spun this quota", Why(v => v.SpinsLeft = 0));
        TimeOfDay.Instance.quotaFulfilled = 200;
        // 200 of a 300 quota is too little when the quota must be met.
        Assert.Equal("Meet the quota first (200/300)", Why(_ => { }));
        Game.Terminal.groupCredits = 49;
        // once the quota need is dropped, 49 credits fall short of the 50 minimum.
        Assert.Equal("Needs 50 credits to stake", Why(v => v.NeedQuotaMet = false));
    }

    [Fact]
    public void The_stake_is_a_share_of_the_quota_fulfilled_clamped_and_never_more_than_the_credits()
    {
        Game.Lobby();
        var v = new View { StakePercent = 10, MinStake = 50, MaxStake = 500 };
        // 10% of the 1000 fulfilled is 100, inside 50 to 500.
        Assert.Equal(100, Host.Stake(v));
        TimeOfDay.Instance.quotaFulfilled = 100;
        // 10% of 100 is 10, which is raised to the minimum of 50.
        Assert.Equal(50, Host.Stake(v));
        TimeOfDay.Instance.quotaFulfilled = 9000;
        // 10% of 9000 is 900, which is cut to the maximum of 500.
        Assert.Equal(500, Host.Stake(v));
        v.MaxStake = 10;                                          // a maximum under the minimum gives way to it
        Assert.Equal(50, Host.Stake(v));
        Game.Terminal.groupCredits = 30;
        // the stake is capped at the 30 credits held, even below the minimum.
        Assert.Equal(30, Host.Stake(v));
    }

    [Fact]
    public void The_wav_reader_turns_away_sound_that_isnt_16_bit()
    {
        Game.Lobby();
        var harmony = new Harmony("tests.wav");
        // the prefix replaces every resource read made by Art.Res with the 8-bit stream.
        harmony.Patch(AccessTools.Method(typeof(Art), "Res"), prefix: new HarmonyMethod(typeof(Rules), nameof(EightBit)));
        // the patch is removed in the finally, so later tests read the real sounds.
        try { Assert.Null(AccessTools.Method(typeof(Art), "Wav").Invoke(null, new object[] { "tick" })); }
        finally { harmony.UnpatchAll("tests.wav"); }
    }

    /// <summary>every resource read as an 8-bit mono wav of four samples</summary>
    static bool EightBit(ref Stream __result)
    {
        var s = new MemoryStream(); var w = new BinaryWriter(s);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(40); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // a PCM format chunk: one channel, 8000 samples a second, one byte per block, 8 bits per
        // sample.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(4); w.Write(new byte[] { 128, 130, 126, 128 });
        // the stream is rewound so the reader starts at the RIFF header, and returning false skips
        // the real Res.
        s.Position = 0; __result = s;
        return false;
    }
}
