using System;
using System.Linq;
using Xunit;

namespace QuotaRoulette.Tests;

public class Joins : Fresh
{
    [Fact]
    public void Spins_used_are_saved_with_the_game_read_back_at_lobby_start_wiped_on_reset_and_never_in_the_challenge()
    {
        Game.Lobby(save: "LCSaveFile2"); var wheel = Game.Company();
        // the reset clears any count left in this save from earlier runs.
        GameNetworkManager.Instance.ResetSavedGameValues();
        Host.Forced = (byte)Kind.Even; Game.PressE(wheel);
        GameNetworkManager.Instance.SaveGame();
        Game.Lobby(save: "LCSaveFile3");                        // another save, never spun: its own count, and no spin left over
        Assert.Equal(1, Host.SpinsLeft);
        Assert.False(Spinner.Active);
        Game.Lobby(save: "LCSaveFile2");
        // the spin taken before saving is read back, so none remain.
        Assert.Equal(0, Host.SpinsLeft);
        GameNetworkManager.Instance.ResetSavedGameValues();
        Assert.Equal(1, Host.SpinsLeft);
        // the reset writes an empty value, which differs from the "none" returned when the key is
        // absent.
        Assert.Equal("", ES3.Load("QuotaRoulette.Spins", "LCSaveFile2", "none"));
        Game.Lobby(save: "LCChallengeFile"); wheel = Game.Company();
        Spin(wheel, Kind.Even);
        GameNetworkManager.Instance.SaveGame();
        // the challenge save never gets the key written.
        Assert.Equal("none", ES3.Load("QuotaRoulette.Spins", "LCChallengeFile", "none"));
    }

    [Fact]
    public void A_sale_won_lowers_the_next_listing_and_is_gone_the_listing_after()
    {
        Game.Lobby(); var wheel = Game.Company();
        Spin(wheel, Kind.Sale);
        // each listing seeds Random with 3, so all three roll the same base percentages and differ
        // only by the sale.
        int[] Listing() { UnityEngine.Random.InitState(3); Game.Terminal.SetItemSales(); return (int[])Game.Terminal.itemSalesPercentages.Clone(); }
        var onSale = Listing(); var after = Listing(); var own = Listing();
        // at least one entry must sit above 70, or the cut would leave the listing unchanged.
        Assert.Contains(own, p => p > 70);
        Assert.Equal(own.Select(p => Math.Min(p, 70)), onSale);  // a 30% cut
        Assert.Equal(own, after);
    }

    [Fact]
    public void Host_chat_commands_test_spin_reset_and_pin_the_next_outcome_and_other_lines_reach_the_chat()
    {
        Game.Lobby(); var wheel = Game.Company();
        var hud = HUDManager.Instance;
        // an unknown outcome name is only reported, and nothing is pinned.
        Assert.Contains("no outcome called moon", Printed(() => hud.AddTextToChatOnServer("/roulette force moon")));
        hud.AddTextToChatOnServer("/roulette force JACKPOT");
        Assert.Equal((int)Kind.Jackpot, Host.Forced);
        hud.AddTextToChatOnServer("/roulette test");
        Assert.True(Spinner.Current.Test);
        Land();
        // the test spin still takes the 100 stake and pays the 500 jackpot, yet it leaves the
        // quota's one spin unused.
        Assert.Equal(1000 - 100 + 500, Credits);
        Assert.Equal(1, Host.SpinsLeft);
        Spin(wheel, Kind.Bust);
        Assert.Equal(0, Host.SpinsLeft);
        hud.AddTextToChatOnServer("/roulette reset");
        Assert.Equal(1, Host.SpinsLeft);
        hud.AddTextToChatOnServer("/roulette force half");
        hud.AddTextToChatOnServer("/roulette force");
        // "force" with no name clears the pin that "half" set.
        Assert.Equal(-1, Host.Forced);
        hud.AddTextToChatOnServer("hello");
        // only the ordinary line reached the chat history; the commands were consumed.
        Assert.Equal(new[] { "hello" }, hud.ChatMessageHistory);
        Game.Lobby(host: false);
        HUDManager.Instance.AddTextToChatOnServer("/roulette test");
        // on a client the command is passed through as plain chat.
        Assert.Equal(new[] { "/roulette test" }, HUDManager.Instance.ChatMessageHistory);
    }
}
