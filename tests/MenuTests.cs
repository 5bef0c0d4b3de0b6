// Fighter setup and the PLUS menu, driven by keys and pads as the players drive them.
using System.Collections.Generic;
using HarmonyLib;
using InControl;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class MenuTests
{
    [Fact]
    public void MenuPicksTheOpenerChangesLooksAndSavesThem()
    {
        var home = Session.NewHome();
        var host = Session.Start(home);
        host.JoinKeyboard();
        host.JoinPad();
        host.Wait(30);
        // The keyboard player is index 0 and the pad player index 1; the pad player starts on skin
        // 0, style 0 and super 1.
        Assert.Equal((0, 0, 1), (host.Get<PlusFighter>(1).Skin, host.Get<PlusAbility>(1).Style, host.Get<PlusAbility>(1).Super));

        // M opens the menu on the keyboard player's own fighter, and the private row field starts
        // at 1, so the first Right press changes the skin rather than the chosen player.
        host.Key(KeyCode.M);
        Assert.Contains("Player 1  (YOU)", host.Screen());
        Assert.Equal(1, Traverse.Create(Plugin.Instance).Field("row").GetValue<int>());
        host.Key(KeyCode.RightArrow);
        Assert.Contains("Gold", host.Screen());
        Assert.Equal(1, host.Get<PlusFighter>(0).Skin);
        // Down then Right raises the style row by one, and Down then Left lowers the power row.
        // Each change is written to the config under 1-based keys, so player index 0 is saved as
        // Player1.
        host.Key(KeyCode.DownArrow); host.Key(KeyCode.RightArrow);
        host.Key(KeyCode.DownArrow); host.Key(KeyCode.LeftArrow);
        Assert.Equal((1, 1, 0), (Session.Saved("Skins", 1), Session.Saved("Styles", 1), Session.Saved("Powers", 1)));

        // The pad's Back closes the menu that the keyboard opened. Pressing it again reopens the
        // menu on the pad's own fighter, Player 2.
        host.Pad(1, InputControlType.Back);
        Assert.False(Plugin.Instance.menu);
        host.Pad(1, InputControlType.Back);
        Assert.Contains("Player 2  (YOU)", host.Screen());
        // Up reaches the who row and Right moves to Player 3. The stick pushed down reaches the
        // look row, and Right there tries to change a player who has not joined, which is refused
        // with a toast.
        host.Pad(1, InputControlType.DPadUp);
        host.Pad(1, InputControlType.DPadRight);
        host.Pad(1, new Dictionary<InputControlType, float> { [InputControlType.LeftStickY] = -1f });   // the stick down: to LOOK
        host.Pad(1, InputControlType.DPadRight);
        Assert.Equal("Player 3 has not joined yet!", Session.Toast());

        // With Typing set, Escape is expected to leave the open menu as it is.
        Example.Host.Typing = true;
        host.Key(KeyCode.Escape);
        Assert.True(Plugin.Instance.menu);
        Example.Host.Typing = false;

        // A new boot over the same home folder reads the config back, so the keyboard fighter
        // joins with the skin, style and power chosen above.
        host = Session.Start(home);
        host.JoinKeyboard();
        host.Wait(30);
        Assert.Equal((1, 1, 0), (host.Get<PlusFighter>(0).Skin, host.Get<PlusAbility>(0).Style, host.Get<PlusAbility>(0).Super));
    }

    [Fact]
    public void WhoCyclesEveryPlayerThenEveryoneAndBack()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        // Row(0) opens the menu if needed and presses Down until the who row is selected.
        host.Row(0);
        // Only the keyboard player has joined, so each slot from 2 to 8 is shown as not here.
        for (var i = 2; i <= 8; i++) { host.Key(KeyCode.RightArrow); Assert.Contains("Player " + i + "  (not here)", host.Screen()); }
        // After the eighth slot comes Everyone, then the list wraps to Player 1. Left from Player
        // 1 goes back to Everyone, so the cycle wraps both ways.
        host.Key(KeyCode.RightArrow);
        Assert.Contains("Everyone", host.Screen());
        host.Key(KeyCode.RightArrow);
        Assert.Contains("Player 1  (YOU)", host.Screen());
        host.Key(KeyCode.LeftArrow);
        Assert.Contains("Everyone", host.Screen());
    }

    [Fact]
    public void HotkeysPickWhoAndStepTheirSkin()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Wait(30);
        // F5 steps the current target's skin forward and saves it, and holding Shift steps it back
        // to 0. F4 moves the target to the next player, and F5 on that unjoined player only shows
        // a toast.
        host.Key(KeyCode.F5);
        Assert.Equal((1, 1, "Player 1 looks like Gold!"), (host.Get<PlusFighter>(0).Skin, Session.Saved("Skins", 1), Session.Toast()));
        host.Key(KeyCode.LeftShift, KeyCode.F5);
        Assert.Equal((0, 0), (host.Get<PlusFighter>(0).Skin, Session.Saved("Skins", 1)));
        host.Key(KeyCode.F4);
        Assert.Equal("Changing Player 2!", Session.Toast());
        host.Key(KeyCode.F5);
        Assert.Equal("Player 2 has not joined yet!", Session.Toast());
    }

    [Fact]
    public void HelpToastAndReadyBadgeShow()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Wait(30);
        // The help line and the ready badge are checked only after a fight has started.
        host.Fight();
        host.Wait(10);
        Assert.Contains("M / VIEW = menu   RB / E = power", host.Screen());
        Assert.Contains("Dash ready!", host.Screen());
        // Using the power with E removes the ready badge.
        host.Key(KeyCode.E);
        Assert.DoesNotContain("Dash ready!", host.Screen());
        host.Key(KeyCode.M);
        Assert.Contains("PLUS menu!", host.Screen());
        // The menu toast is gone after 240 frames.
        host.Wait(4 * 60);
        Assert.DoesNotContain("PLUS menu!", host.Screen());
    }
}
