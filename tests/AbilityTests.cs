// Styles, super powers and the damage rules.
using InControl;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class AbilityTests
{
    /// <summary>Two fighters in a fight, player 0 (keyboard) at z = 0 aiming right, player 1 (pad) at z = 3.</summary>
    static Example.Host Pair(int super0 = 0, int style0 = 0)
    {
        var host = Session.Start();
        host.JoinKeyboard(); host.JoinPad();
        host.Wait(30);
        host.Fight();
        host.Put(0, 0f, 1f); host.Put(1, 3f, 1f);
        host.Aim(0, "right");
        host.Get<PlusAbility>(0).Super = super0;
        host.Get<PlusAbility>(0).Style = style0;
        // Player 1's super is set to 0 explicitly because the saved default for Powers is 1, as
        // the config test expects.
        host.Get<PlusAbility>(1).Super = 0;
        host.Wait(30);
        return host;
    }

    static float Health(Example.Host host, int p) => host.Get<HealthHandler>(p).health;

    [Fact]
    public void StylesScaleTheGamesOwnNumbersAndFreezeCutsThem()
    {
        var host = Pair();
        float force = host.Get<Movement>(0).forceMultiplier, jump = host.Get<Movement>(0).jumpForceMultiplier, punch = host.Get<Fighting>(0).punchForce;
        host.Get<PlusAbility>(0).Style = 2;   // Runner
        host.Frame();
        Assert.Equal(force * 1.5f, host.Get<Movement>(0).forceMultiplier, 3);
        host.Get<PlusAbility>(0).Style = 5;   // Brawler
        host.Get<PlusAbility>(0).Freeze(1f);
        host.Frame();
        // With Brawler set and a freeze running, the expected values are force ×0.25, jump ×0.5
        // and punch ×1.6 of the style-0 values read above; the tuple compare is exact, with no
        // tolerance.
        Assert.Equal((force * 0.25f, jump * 0.5f, punch * 1.6f),
            (host.Get<Movement>(0).forceMultiplier, host.Get<Movement>(0).jumpForceMultiplier, host.Get<Fighting>(0).punchForce));
        // After 70 more frames the one-second freeze is expected to be over. Force must be back at
        // the style-0 value while Brawler is still set, so Brawler leaves the movement force as it
        // is.
        host.Wait(70);
        Assert.Equal(force, host.Get<Movement>(0).forceMultiplier, 3);
    }

    [Fact]
    public void ANinjaJumpsOnceMoreInMidAir()
    {
        var host = Pair(style0: 1);
        host.Jump(0);
        // The first jump leaves the ground. After 15 frames the fighter is in the air, so the
        // second jump is the extra mid-air one and must add more than 3 to the torso's upward
        // velocity.
        host.Wait(15);
        float before = host.Torso(0).GetComponent<Rigidbody>().velocity.y;
        host.Jump(0);
        float after = host.Torso(0).GetComponent<Rigidbody>().velocity.y;
        Assert.True(after > before + 3f, before + " -> " + after);
        host.Wait(5);
        before = host.Torso(0).GetComponent<Rigidbody>().velocity.y;
        // A third jump 5 frames later must not raise the velocity, so the Ninja gets one extra
        // jump and no more.
        host.Jump(0);
        Assert.True(host.Torso(0).GetComponent<Rigidbody>().velocity.y <= before);
    }

    [Fact]
    public void DamageRulesShieldArmourAndHit()
    {
        var host = Pair(super0: 3, style0: 3);   // Shield, Tank
        // With Tank, a 20-point hurt is expected to cost only 11 health, a factor of 0.55.
        host.Hurt(0, 20f);
        Assert.Equal(100f - 11f, Health(host, 0), 3);
        host.Key(KeyCode.E);
        host.Hurt(0, 50f);
        Assert.Equal(89f, Health(host, 0), 3);
        // Once 160 frames have passed, the shield is expected to be gone and Tank armour alone
        // applies again: 89 - 11 = 78.
        host.Wait(160);
        host.Hurt(0, 20f);
        Assert.Equal(78f, Health(host, 0), 3);

        host.Get<PlusAbility>(0).Style = 5;   // Brawler
        var victim = host.Get<HealthHandler>(1);
        // Player 0 is now the attacker. Brawler is expected to double a Default hit (10 costs 20,
        // 100 to 80) but not an Explosion (10 costs 10, 80 to 70).
        victim.TakeDamage(10f, host.Player(0), DamageType.Default, true, Vector3.zero, Vector3.zero);
        Assert.Equal(80f, victim.health, 3);
        victim.TakeDamage(10f, host.Player(0), DamageType.Explosion, true, Vector3.zero, Vector3.zero);
        Assert.Equal(70f, victim.health, 3);
    }

    [Fact]
    public void DashSuperJumpAndTeleportMoveTheFighter()
    {
        var host = Pair(super0: 1);
        host.Put(1, 11f, 1f);
        float z = host.Torso(0).position.z;
        // The dash runs toward player 1 at z = 11. Within 20 frames the torso must cover more than
        // 2 units, and player 1 must lose at least 25 health.
        host.Key(KeyCode.E);
        host.Wait(20);
        Assert.True(host.Torso(0).position.z > z + 2f);
        Assert.True(Health(host, 1) <= 75f);
        float ready = host.Get<PlusAbility>(0).Ready;
        host.Key(KeyCode.E);   // still cooling down
        Assert.Equal(ready, host.Get<PlusAbility>(0).Ready);

        host.Get<PlusAbility>(0).Super = 2;
        host.Get<PlusAbility>(0).Ready = 0f;
        float y = host.Torso(0).position.y;
        // Q fires the super as well as E. Ready is zeroed first to skip the dash's cooldown, and
        // super 2 must lift the torso more than 5 units within 20 frames.
        host.Key(KeyCode.Q);
        host.Wait(20);
        Assert.True(host.Torso(0).position.y > y + 5f);

        host.Wait(180);
        host.Put(1, -10f, 1f);
        host.Get<PlusAbility>(0).Super = 5;
        host.Get<PlusAbility>(0).Ready = 0f;
        z = host.Torso(0).position.z;
        host.Key(KeyCode.E);
        // There is no Wait before this check, so the teleport (super 5) must move the torso 6.5 to
        // 7.5 units along z in the same frame as the key press.
        Assert.InRange(host.Torso(0).position.z - z, 6.5f, 7.5f);
    }

    [Fact]
    public void SlamFireballFreezeAndThunderHitOthers()
    {
        var host = Pair(super0: 4);
        host.Put(0, 0f, 6f);
        host.Key(KeyCode.E);
        host.Wait(60);
        // Player 0 starts 6 units up for the slam (super 4), which must take at least 35 from
        // player 1 within 60 frames.
        Assert.True(Health(host, 1) <= 65f);

        foreach (var (super, damage) in new[] { (6, 38f), (8, 40f) })
        {
            host.Get<HealthHandler>(1).health = 100f;
            host.Put(1, 3f, 1f);
            host.Get<PlusAbility>(0).Super = super;
            host.Get<PlusAbility>(0).Ready = 0f;
            host.Key(KeyCode.E);
            host.Wait(30);
            Assert.True(Health(host, 1) <= 100f - damage + 0.01f, super + ": " + Health(host, 1));
        }

        host.Put(1, 3f, 1f);
        host.Get<PlusAbility>(0).Super = 7;
        host.Get<PlusAbility>(0).Ready = 0f;
        host.Key(KeyCode.E);
        // There is no Wait before this check either, so the freeze (super 7) must land on player 1
        // in the same frame as the key press.
        Assert.True(host.Get<PlusAbility>(1).FrozenUntil > Time.time);

        host.Put(1, 40f, 1f);
        host.Get<PlusAbility>(0).Super = 8;
        host.Get<PlusAbility>(0).Ready = 0f;
        host.Key(KeyCode.E);
        // With player 1 at z = 40, out of reach, super 8 must leave Ready no more than half a
        // second after the current time.
        Assert.InRange(host.Get<PlusAbility>(0).Ready - Time.time, 0f, 0.5f);
    }

    [Fact]
    public void SupersWaitForThePadButtonAndNotWhilePausedTypingOrDead()
    {
        var host = Pair();
        host.Get<PlusAbility>(1).Super = 3;
        host.Pad(1, InputControlType.RightBumper);
        Assert.True(host.Get<PlusAbility>(1).ShieldUntil > Time.time);

        host.Get<PlusAbility>(0).Super = 3;
        PauseManager.isPaused = true;
        host.Key(KeyCode.E);
        PauseManager.isPaused = false;
        Example.Host.Typing = true;
        host.Key(KeyCode.E);
        Example.Host.Typing = false;
        host.Hurt(0, 999f);
        host.Key(KeyCode.E);
        // A paused game, typing and a dead fighter (999 damage) must each block E. No shield was
        // ever raised, so ShieldUntil is still 0.
        Assert.Equal(0f, host.Get<PlusAbility>(0).ShieldUntil);
    }
}
