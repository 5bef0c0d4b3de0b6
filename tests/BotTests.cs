// The BOTS row, the AI Squad mod's bots and the picks they get.
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class BotTests
{
    [Fact]
    public void WithoutTheSquadModTheRowAsksForIt()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        // Row 5 is the bots row. Without the squad mod, pressing right only shows a toast, and the
        // row's text names the mod.
        host.Row(5);
        host.Key(KeyCode.RightArrow);
        Assert.Equal("Install the AI Squad mod to add bots!", Session.Toast());
        Assert.Contains("(needs AI Squad mod)", host.Screen());
    }

    [Fact]
    public void SquadBotsJoinWithFixedPicksThatAreNeverSaved()
    {
        var host = Session.Start(squad: true);
        host.JoinKeyboard();
        host.Row(5);
        host.Key(KeyCode.RightArrow);
        host.Key(KeyCode.RightArrow);
        host.Wait(30);
        var bots = Example.Host.Handler.players.Where(c => c.isAI).ToList();
        Assert.Equal(new[] { "Forge", "Echo" }, bots.Select(b => PlusSkins.Get(b.GetComponent<PlusFighter>().Skin).Name));
        // Each right press adds one squad bot: first Forge with style 3 and super 4, then Echo
        // with style 1 and super 2.
        Assert.Equal(new[] { (3, 4), (1, 2) }, bots.Select(b => (b.GetComponent<PlusAbility>().Style, b.GetComponent<PlusAbility>().Super)));
        Assert.Contains("2 AI fighters", host.Screen());
        host.Key(KeyCode.LeftArrow);
        // Left removes one bot. The later check finds Echo left, so Forge is the one removed.
        Assert.Contains("1 AI fighters", host.Screen());

        host.Key(KeyCode.DownArrow); host.Key(KeyCode.DownArrow);   // round to WHO
        host.Key(KeyCode.LeftArrow);                                 // Everyone
        host.Key(KeyCode.DownArrow);
        host.Key(KeyCode.RightArrow);
        var bot = Example.Host.Handler.players.Single(c => c.isAI);
        Assert.Equal("Echo", PlusSkins.Get(bot.GetComponent<PlusFighter>().Skin).Name);
        // After the change made for Everyone, the saved skins are 1 for Player1 and 0 for Player2.
        // The human's pick is saved, the bot's slot is not, and the bot keeps Echo.
        Assert.Equal((1, 0), (Session.Saved("Skins", 1), Session.Saved("Skins", 2)));
    }

    [Fact]
    public void OtherBotsGetARandomSkinAndSuper()
    {
        var host = Session.Start();
        Random.InitState(19);   // rolls on which a range from 0 would give Normal and None
        // Eight pads join and are then marked as AI. After 30 frames, every fighter must have a
        // skin and a super other than 0.
        for (var i = 0; i < 8; i++) { var c = host.JoinPad(); c.isAI = true; }
        host.Wait(30);
        foreach (var c in Example.Host.Handler.players)
        {
            Assert.NotEqual(0, c.GetComponent<PlusFighter>().Skin);
            Assert.NotEqual(0, c.GetComponent<PlusAbility>().Super);
        }
    }

    [Fact]
    public void ASquadBotUsesItsSuperNearAnEnemy()
    {
        var host = Session.Start(squad: true);
        host.JoinKeyboard();
        host.Wait(30);
        host.Row(5);
        host.Key(KeyCode.RightArrow);
        host.Fight();
        host.Get<PlusAbility>(0).ShieldUntil = float.MaxValue;   // the bot must not win first
        // BotUses is static, so it is reset before counting.
        PlusAbility.BotUses = 0;
        // The loop runs at most 840 frames and stops at the first super a bot uses. Every 60th
        // frame the human is put 3 units past the bot's torso along z, at height 0.5, so an enemy
        // stays near.
        for (var i = 0; i < 14 * 60 && PlusAbility.BotUses == 0; i++)
        {
            if (i % 60 == 0) host.Put(0, host.Torso(1).position.z + 3f, 0.5f);
            host.Frame();
        }
        Assert.True(PlusAbility.BotUses > 0);
    }
}
