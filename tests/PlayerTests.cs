// More than four local players: joins, colours, layers, spawns and bullets.
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class PlayerTests
{
    [Fact]
    public void EightPlayersJoinWithTheirOwnColourLayerAndSpawn()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        // Seven pads join after the keyboard, making eight players. The ninth join returns null.
        for (var i = 1; i < 8; i++) Assert.True(host.JoinPad());
        Assert.Null(host.JoinPad());
        var players = Example.Host.Handler.players;
        Assert.Equal(Enumerable.Range(0, 8), players.Select(c => c.playerID));
        // Players 4 to 7 get four extra colours of their own, in join order.
        Assert.Equal(new[] { Color.white, new Color(0.12f, 0.12f, 0.14f), new Color(1f, 0.5f, 0.05f), new Color(0.6f, 0.25f, 0.95f) },
            players.Skip(4).Select(c => c.GetComponent<CharacterInformation>().myMaterial.color));
        // The first four torsos use layers 8 to 11. The extra four skip 12 and use 13 to 16.
        Assert.Equal(new[] { 8, 9, 10, 11, 13, 14, 15, 16 }, players.Select(c => c.GetComponentInChildren<Torso>().gameObject.layer));
        // Layer 13 collides with layer 8, layer 14 ignores itself, and layer 15 follows layer 8's
        // rule against layer 5.
        Assert.False(Physics.GetIgnoreLayerCollision(13, 8));
        Assert.True(Physics.GetIgnoreLayerCollision(14, 14));
        Assert.Equal(Physics.GetIgnoreLayerCollision(8, 5), Physics.GetIgnoreLayerCollision(15, 5));

        host.Fight();
        var spawns = GameManager.Instance.currentMapInfo.spawnPoints;
        // Extra players take spawn point i mod count, shifted 1.6 in z, and the sign flips with
        // each full pass. For example, with 3 points, player 4 gives 4/3 = 1, which is odd, so
        // +1.6, while player 6 gives 2, so -1.6.
        for (var i = 4; i < 8; i++)
        {
            var at = players[i].GetComponentInChildren<Torso>().transform.position;
            var spawn = spawns[i % spawns.Length].localPosition;
            Assert.Equal(i / spawns.Length % 2 == 1 ? 1.6f : -1.6f, at.z - spawn.z, 2);
        }
    }

    [Fact]
    public void APlayerPastFourDoesNotShootItself()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        for (var i = 1; i < 5; i++) host.JoinPad();
        host.Fight();
        // The Bouncer is chosen by its index among the Weapons children and picked up with no
        // pickup object.
        var ws = host.Player(4).GetComponentInChildren<Weapons>(true).transform;
        host.Get<Fighting>(4).PickUpWeapon(ws.Cast<Transform>().First(t => t.name.EndsWith(" Bouncer")).GetSiblingIndex(), null);
        host.Aim(4, "down");
        host.Wait(30);
        // The fighter fires straight down from height 3, so its bouncing bullet comes back at it.
        host.Put(4, 0f, 3f);
        host.Attack(4);
        host.Wait(30);
        // Full health shows that player 4's own bullet did no harm.
        Assert.Equal(100f, host.Get<HealthHandler>(4).health);
    }

    [Fact]
    public void OnlineTheFifthJoinIsTheGamesOwn()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        for (var i = 1; i < 4; i++) host.JoinPad();
        Example.Host.Online = true;
        var fifth = host.JoinPad();
        // Online, the fifth join keeps the game's layer 12 and the colour table stays at four
        // entries.
        Assert.Equal(12, fifth.GetComponentInChildren<Torso>().gameObject.layer);
        Assert.Equal(4, Example.Host.Handler.colors.Length);
    }
}
