// PLUS weapons: giving one from the menu, PLUS pickups in the arena and picking them up.
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class WeaponTests
{
    /// <summary>The fighter touches the pickup: the game hands it over.</summary>
    static void Touch(Example.Host host, Component pickup)
    {
        // The game's own pick-up is given the pickup's id and object, and one frame lets the
        // hand-over finish.
        host.Get<Fighting>(0).PickUpWeapon(pickup.GetComponent<WeaponPickUp>().id, pickup.gameObject);
        host.Frame();
    }

    [Fact]
    public void TheWeaponRowGivesATunedCopyOnlyInALocalFight()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Wait(30);
        // Row 4 is the weapon row. Outside a fight, and when online, Return only shows a refusal
        // toast.
        host.Row(4);
        host.Key(KeyCode.Return);
        Assert.Equal("Start a fight first, then grab a weapon!", Session.Toast());
        Example.Host.Online = true;
        host.Key(KeyCode.Return);
        Assert.Equal("PLUS weapons are for local games.", Session.Toast());
        Example.Host.Online = false;

        host.Fight();
        // In a local fight Return gives power 1 as a renamed sniper copy with cooldown 0.5, 14
        // bullets and its own material, and closes the menu. The original sniper keeps its own
        // cooldown.
        host.Key(KeyCode.Return);
        var w = host.Get<Fighting>(0).weapon;
        Assert.EndsWith(" PlusMegaBlaster", w.name);
        Assert.Equal((0.5f, 14), (w.cd, w.startBullets));
        Assert.Equal("Mega Blaster! The sniper, but it fires THREE huge bullets at once.", Session.Toast());
        Assert.False(Plugin.Instance.menu);
        var sniper = w.transform.parent.Cast<Transform>().First(t => t.name.EndsWith("Sniper")).GetComponent<Weapon>();
        Assert.NotEqual(0.5f, sniper.cd);
        Assert.NotSame(sniper.GetComponentInChildren<Renderer>(true).sharedMaterial, w.GetComponentInChildren<Renderer>(true).sharedMaterial);
        // A second Return keeps the same held weapon and adds no child to the weapon list.
        var copies = w.transform.parent.childCount;

        host.Row(4);
        host.Key(KeyCode.Return);
        Assert.Same(w, host.Get<Fighting>(0).weapon);
        Assert.Equal(copies, w.transform.parent.childCount);

        // Each Right press steps the weapon row's power. Power 2 leaves the hands empty, and every
        // other power holds a copy named after it with the spaces removed.
        for (var power = 2; power < PlusWeapons.All.Length; power++)
        {
            host.Row(4);
            host.Key(KeyCode.RightArrow);
            host.Key(KeyCode.Return);
            var held = host.Get<Fighting>(0).weapon;
            Assert.Equal(power, host.Get<PlusFighter>(0).Power);
            if (power == 2) Assert.False(held);
            else Assert.EndsWith(" Plus" + PlusWeapons.All[power].Name.Replace(" ", ""), held.name);
        }

        // A dead fighter is refused.
        host.Hurt(0, 999);
        host.Row(4);
        host.Key(KeyCode.Return);
        Assert.Equal("Player 1 can't hold it right now!", Session.Toast());
    }

    [Fact]
    public void LooseWeaponsRollOnceAndPlusPickupsGiveTheirPower()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Fight();
        var names = host.Player(0).GetComponentInChildren<Weapons>(true).transform.Cast<Transform>().Select(t => t.name).ToList();
        int rpg = names.FindIndex(n => n.EndsWith("RPG")), pistol = names.FindIndex(n => n.EndsWith("Pistol")), shield = names.FindIndex(n => n.EndsWith("Shield"));
        // Reseeding makes the rolls for these drops repeat on every run.
        Random.InitState(1);
        for (var i = 0; i < 40; i++) host.Drop(pistol, new Vector3(0f, 1f, 20f + i));
        // Shields never become PLUS pickups.
        for (var i = 0; i < 10; i++) host.Drop(shield, new Vector3(0f, 1f, 70f + i));   // never swings: no PLUS version
        host.Wait(60);
        var loose = Object.FindObjectsOfType<WeaponPickUp>();
        int plus = loose.Count(p => p.GetComponent<PlusPickup>());
        // Between 10 and 30 of the 40 dropped pistols should become PLUS pickups, renamed with a
        // PLUS tag and coloured gold.
        Assert.InRange(plus, 10, 30);
        Assert.DoesNotContain(loose, p => p.id == shield && p.GetComponent<PlusPickup>());
        var one = loose.First(p => p.GetComponent<PlusPickup>());
        Assert.Contains("[PLUS ", one.name);
        Assert.Equal(new Color(1f, 0.78f, 0.04f, 1f), one.GetComponentInChildren<Renderer>().sharedMaterial.color);

        // RPGs are dropped, up to 20 times, until one rolls as a Rocket Fists pickup, power 2.
        for (var tries = 0; tries < 20 && !Object.FindObjectsOfType<PlusPickup>().Any(p => p.Power == 2); tries++)
            host.Drop(rpg, new Vector3(0f, 1f, -20f - tries));
        host.Wait(30);
        var fists = Object.FindObjectsOfType<PlusPickup>().First(p => p.Power == 2);
        Assert.Contains("[PLUS Rocket Fists]", fists.name);

        // Touching the fists pickup sets power 2 with no weapon in hand and shows its toast.
        Touch(host, fists);
        Assert.Equal(2, host.Get<PlusFighter>(0).Power);
        Assert.False(host.Get<Fighting>(0).weapon);
        Assert.Equal("WOW! You found the Rocket Fists! No gun: your punches explode and rocket you forward.", Session.Toast());

        var power = one.GetComponent<PlusPickup>().Power;
        // Touching another PLUS pickup sets that pickup's power and hands over a weapon named as a
        // PLUS copy.
        Touch(host, one);
        Assert.Equal(power, host.Get<PlusFighter>(0).Power);
        Assert.Contains(" Plus", host.Get<Fighting>(0).weapon.name);

        var plain = Object.FindObjectsOfType<WeaponPickUp>().First(p => !p.GetComponent<PlusPickup>());
        // A plain pickup resets the power to 0 and gives the game's own weapon.
        Touch(host, plain);
        Assert.Equal(0, host.Get<PlusFighter>(0).Power);
        Assert.DoesNotContain("Plus", host.Get<Fighting>(0).weapon.name);
    }

    [Fact]
    public void PickupsAreNotRolledOnline()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Fight();
        Example.Host.Online = true;
        // When online, none of the weapons dropped during the fight becomes a PLUS pickup.
        for (var i = 0; i < 10; i++) host.Drop(0, new Vector3(0f, 1f, 20f + i));
        host.Wait(60);
        Assert.Empty(Object.FindObjectsOfType<PlusPickup>());
    }
}
