// PLUS weapon powers in use: extra bullets, changed bullets and their hits, punches and swings.
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class PowerTests
{
    /// <summary>Three fighters in a fight, standing at z = 0, 4 and 7, player 0 aiming at the others.</summary>
    static Example.Host Line()
    {
        var host = Session.Start();
        host.JoinKeyboard(); host.JoinPad(); host.JoinPad();
        host.Wait(30);
        host.Fight();
        host.Put(0, 0f, 1f); host.Put(1, 4f, 1f); host.Put(2, 7f, 1f);
        host.Aim(0, "right");
        host.Wait(20);
        return host;
    }

    /// <summary>
    /// All live projectiles in the scene are counted, so bullets left over from earlier shots would
    /// add to the count. That is why the steps below wait before shooting again.
    /// </summary>
    static ProjectileCollision[] Bullets() => Object.FindObjectsOfType<ProjectileCollision>();

    /// <summary>
    /// This is the base damage of the held weapon's projectile prefab, which each power's
    /// multiplier is checked against.
    /// </summary>
    static float PrefabDamage(Example.Host host) =>
        host.Get<Fighting>(0).weapon.projectile.GetComponent<ProjectileCollision>().damage;

    [Fact]
    public void MegaBlasterAndSplitterFireExtraChangedBulletsAndVanillaWeaponsDoNot()
    {
        var host = Line();
        // Power 1 fires three bullets, each with 2.2 times the prefab damage.
        PlusWeapons.Give(host.Player(0), 1, true);
        host.Frame();
        host.Attack(0);
        Assert.Equal(3, Bullets().Length);
        Assert.All(Bullets(), b => Assert.Equal(PrefabDamage(host) * 2.2f, b.damage, 3));

        host.Wait(310);   // the bullets before are gone
        // Power 12 fires five bullets, each with 0.55 times the prefab damage.
        PlusWeapons.Give(host.Player(0), 12, true);
        host.Wait(40);
        host.Attack(0);
        Assert.Equal(5, Bullets().Length);
        Assert.All(Bullets(), b => Assert.Equal(PrefabDamage(host) * 0.55f, b.damage, 3));

        host.Wait(310);
        var ws = host.Player(0).GetComponentInChildren<Weapons>(true).transform;
        // Picking up a plain Sniper resets Power to 0. Its shot is a single untagged bullet with
        // the prefab's own damage.
        var sniper = GameManager.Instance.SpawnWeapon(ws.Cast<Transform>().First(t => t.name.EndsWith(" Sniper")).GetSiblingIndex(), new Vector3(0f, 1f, -20f));
        host.Get<Fighting>(0).PickUpWeapon(sniper.id, sniper.gameObject);
        Assert.Equal(0, host.Get<PlusFighter>(0).Power);
        host.Wait(40);
        host.Attack(0);
        var plain = Assert.Single(Bullets());
        Assert.Equal(PrefabDamage(host), plain.damage);
        Assert.False(plain.GetComponent<PlusBulletTag>());
        host.Get<PlusFighter>(0).Power = 1;   // granted after that shot, it fires no volley of its own
        host.Frame();
        Assert.DoesNotContain(Bullets(), b => b != plain);
    }

    [Fact]
    public void FreezeRayFreezesAndZapperChainsToAThirdFighter()
    {
        var host = Line();
        PlusWeapons.Give(host.Player(0), 10, true);
        host.Wait(40);
        // The movement force is saved so that the frozen value can be checked as a quarter of it.
        float force = host.Get<Movement>(1).forceMultiplier;
        host.Attack(0);
        host.Wait(20);
        Assert.True(host.Get<PlusAbility>(1).FrozenUntil > Time.time);
        Assert.Equal(force / 4f, host.Get<Movement>(1).forceMultiplier, 3);

        host.Wait(120);
        PlusWeapons.Give(host.Player(0), 11, true);
        host.Wait(40);
        float third = host.Get<HealthHandler>(2).health;
        host.Attack(0);
        host.Wait(20);
        // Power 11 hits player 1, who stands first in line, and the asserted 10 damage lands on
        // player 2, the third fighter.
        Assert.Equal(third - 10f, host.Get<HealthHandler>(2).health, 3);
    }

    [Fact]
    public void GravityBulletsAreSlowPullAndGoAndBouncyBulletsBounceOffTheGround()
    {
        var host = Line();
        // Player 1 is moved behind the shooter, so the shot flies toward player 2 alone.
        host.Put(1, -6f, 1f);
        PlusWeapons.Give(host.Player(0), 4, true);
        host.Wait(40);
        host.Attack(0);
        var bullet = Assert.Single(Bullets());
        Assert.True(bullet.GetComponent<PlusGravityWell>());
        Assert.Equal(PrefabDamage(host) * 0.4f, bullet.damage, 3);
        host.Wait(10);
        // Player 2's torso moving toward negative z shows the slow bullet pulling it back toward
        // itself.
        Assert.True(host.Torso(2).GetComponent<Rigidbody>().velocity.z < -0.2f);
        host.Wait(4 * 60);
        // After 240 frames the bullet has been destroyed, so the Unity object reads as false.
        Assert.False(bullet);

        PlusWeapons.Give(host.Player(0), 3, true);
        // A bouncy bullet aimed down hits the ground at once. Five frames later it still exists
        // and has 9 bounces.
        host.Aim(0, "down");
        host.Wait(40);
        host.Attack(0);
        var bounce = Assert.Single(Bullets()).GetComponent<ProjectileBounce>();
        host.Wait(5);
        Assert.True(bounce);
        Assert.Equal(9, bounce.bounces);
    }

    [Fact]
    public void RocketFistsSwordWavesAndStaffBoltsHitTheFighterInFront()
    {
        var host = Line();
        // Player 1 stands 1.5 in front of the shooter, in punching and swinging reach.
        host.Put(1, 1.5f, 1f);
        host.Wait(10);
        PlusWeapons.Give(host.Player(0), 2, true);
        host.Wait(10);
        float z = host.Torso(0).position.z;
        host.Attack(0);
        // A rocket punch takes at least 26 health and pushes the puncher forward more than 0.05
        // within 3 frames.
        Assert.True(host.Get<HealthHandler>(1).health <= 100f - 26f);
        host.Wait(3);
        Assert.True(host.Torso(0).position.z > z + 0.05f);

        // Each pair is a power and the least damage it must deal. Health and positions are reset
        // before each round, and the 0.01 allows for float rounding.
        foreach (var (power, damage) in new[] { (5, 30f), (6, 38f), (7, 14f), (8, 24f), (9, 6f) })
        {
            host.Get<HealthHandler>(1).health = 100f;
            host.Put(1, 1.5f, 1f); host.Put(0, 0f, 1f);
            host.Wait(60);
            PlusWeapons.Give(host.Player(0), power, true);
            host.Wait(40);
            host.Attack(0);
            host.Wait(30);
            Assert.True(host.Get<HealthHandler>(1).health <= 100f - damage + 0.01f, power + ": " + host.Get<HealthHandler>(1).health);
            // Power 7 also freezes the fighter it hits.
            if (power == 7) Assert.True(host.Get<PlusAbility>(1).FrozenUntil > Time.time);
        }
    }
}
