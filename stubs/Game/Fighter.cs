// Stand-in for the host game's fighter: controller, input, body, movement, health and fists (plain stand-in).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using UnityEngine;

/// <summary>How a human plays: on the keyboard or with a pad.</summary>
public enum InputType { Keyboard, Controller }

/// <summary>What kind of hit it was; weapons, bullets and fists deal Default damage.</summary>
public enum DamageType { Default, Explosion, Unclipable }

/// <summary>
/// A human's controls. Keyboard: A / D walk, W / Space jump. Pad: the left stick walks, Action1
/// jumps. The host may also press jump for one frame by setting JumpWasPressed.
/// </summary>
public sealed class PlayerActions
{
    public InputType InputType;
    public InputDevice Device;
    bool jumpSet;

    /// <summary>Jump was pressed this frame, on the keys or the pad, or set for this frame.</summary>
    public bool JumpWasPressed
    {
        get => jumpSet || (InputType == InputType.Keyboard
            ? Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.Space)
            : Device != null && Device.Action1.WasPressed);
        set => jumpSet = value;
    }

    /// <summary>-1 walks left (-z), 1 right (+z); a pad stick inside 0.2 counts as still.</summary>
    public float Walk
    {
        get
        {
            if (InputType == InputType.Keyboard)
                return (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
            float x = Device != null ? Device.LeftStickX.Value : 0f;
            return Mathf.Abs(x) > 0.2f ? x : 0f;
        }
    }

    public override string ToString() => InputType + (Device != null ? " " + Device.Name : "");
}

/// <summary>A fighter's root: who plays it, its control and the moves the game and AI call.</summary>
public class Controller : MonoBehaviour
{
    public int playerID;
    public bool isAI;
    /// <summary>Out of play: reads no input.</summary>
    public bool inactive;
    public PlayerActions PlayerActions;
    /// <summary>On while the fighter is alive; dying takes it away, reviving gives it back.</summary>
    bool mHasControl;

    CharacterInformation info;
    Movement movement;

    public bool HasControl => mHasControl;

    bool CanAct => mHasControl && !inactive && info && !info.isDead;

    void Awake()
    {
        info = GetComponent<CharacterInformation>();
        movement = GetComponent<Movement>();
    }

    internal void SetControl(bool on) => mHasControl = on;

    public void AssignNewDevice(InputDevice inputDevice, bool keyBoard)
    {
        PlayerActions = new PlayerActions
        {
            InputType = keyBoard ? InputType.Keyboard : InputType.Controller,
            Device = keyBoard ? null : inputDevice
        };
    }

    /// <summary>On: every body part goes to its fighter's layer, 12 for AI, else 8 + playerID. Off: to the Ignore Raycast layer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCollision(bool enabled)
    {
        int layer = !enabled ? 2 : isAI ? 12 : 8 + playerID;
        foreach (var part in GetComponentsInChildren<BodyPart>(true)) part.gameObject.layer = layer;
    }

    /// <summary>Jumps from the ground; forceJump jumps in the air too, keepVelocity adds to a rise.</summary>
    public void Jump(bool forceJump, bool keepVelocity)
    {
        if (CanAct && (forceJump || info.isGrounded)) movement.Jump(keepVelocity);
    }

    /// <summary>Walks: pushes the torso along z by direction (-1 to 1) and faces that way.</summary>
    public void Move(float direction)
    {
        if (CanAct) movement.Walk(direction);
    }

    void Update()
    {
        if (isAI || inactive || PlayerActions == null || !CanAct) return;
        if (ChatManager.isTyping || PauseManager.isPaused) return;
        float walk = PlayerActions.Walk;
        if (walk != 0f) Move(walk);
        if (PlayerActions.JumpWasPressed) Jump(false, false);
    }

    void LateUpdate()
    {
        if (PlayerActions != null) PlayerActions.JumpWasPressed = false;
    }
}

/// <summary>What the game knows about a fighter's state.</summary>
public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
    public bool isGrounded;
    /// <summary>Seconds since the torso last rested on the ground.</summary>
    public float sinceGrounded;
    /// <summary>The fighter's colour.</summary>
    public Material myMaterial;
}

/// <summary>One body that Movement pushes when walking, with its share of the push.</summary>
[System.Serializable]
public class RigidbodyMovement
{
    public Rigidbody rig;
    public float forceMultiplier = 1f;
}

/// <summary>
/// Walking, jumping and balance. The torso is the one free body; while alive, the other parts
/// are held posed around it every physics step (places and velocities), so the fighter moves as
/// one. A dead fighter's parts fall loose.
/// </summary>
public class Movement : MonoBehaviour
{
    public float forceMultiplier = 10f;
    public float jumpForceMultiplier = 10f;
    public RigidbodyMovement[] rigsToMove;
    /// <summary>Every body part, the torso first.</summary>
    Rigidbody[] rigidbodies;
    Collider[] colliders;
    LineRenderer[] lines;
    /// <summary>Each part's place relative to the torso.</summary>
    Vector3[] pose;
    Rigidbody torso;
    Transform aim, weapons;
    CharacterInformation info;
    Fighting fighting;

    const float WalkForce = 5f, GroundFriction = 8f, AirDrag = 1f, HoldDistance = 0.8f;

    void Awake()
    {
        info = GetComponent<CharacterInformation>();
        fighting = GetComponent<Fighting>();
        var t = GetComponentInChildren<Torso>(true);
        var parts = new List<BodyPart> { t.GetComponent<BodyPart>() };
        foreach (var p in GetComponentsInChildren<BodyPart>(true))
            if (p.gameObject != t.gameObject) parts.Add(p);
        rigidbodies = new Rigidbody[parts.Count];
        colliders = new Collider[parts.Count];
        lines = new LineRenderer[parts.Count];
        pose = new Vector3[parts.Count];
        for (var i = 0; i < parts.Count; i++)
        {
            rigidbodies[i] = parts[i].GetComponent<Rigidbody>();
            colliders[i] = parts[i].GetComponent<Collider>();
            lines[i] = parts[i].GetComponent<LineRenderer>();
            pose[i] = parts[i].transform.position - t.transform.position;
        }
        torso = rigidbodies[0];
        var a = GetComponentInChildren<AimTarget>(true);
        if (a) aim = a.transform;
        var w = GetComponentInChildren<Weapons>(true);
        if (w) weapons = w.transform;
        rigsToMove = new[] { new RigidbodyMovement { rig = torso, forceMultiplier = 1f } };
    }

    /// <summary>The aim in the fighters' plane (x dropped), as a unit vector.</summary>
    internal Vector3 AimDirection
    {
        get
        {
            var d = aim ? aim.forward : Vector3.forward;
            d.x = 0f;
            return d.sqrMagnitude < 1e-6f ? Vector3.forward : d.normalized;
        }
    }

    internal Rigidbody Torso => torso;

    bool OnGround(int i) => rigidbodies[i].position.y <= colliders[i].radius + 0.02f;

    internal void Walk(float dir)
    {
        float speed = fighting && fighting.weapon ? fighting.weapon.movementMultiplier : 1f;
        foreach (var r in rigsToMove)
            if (r != null && r.rig)
                r.rig.AddForce(Vector3.forward * (dir * forceMultiplier * r.forceMultiplier * speed * WalkForce), ForceMode.Acceleration);
        if (aim && Mathf.Abs(dir) > 0.1f) aim.rotation = Quaternion.LookRotation(dir > 0f ? Vector3.forward : Vector3.back);
    }

    internal void Jump(bool keepVelocity)
    {
        var v = torso.velocity;
        if (!keepVelocity || v.y < 0f) v.y = 0f;
        torso.velocity = v;
        torso.AddForce(Vector3.up * jumpForceMultiplier, ForceMode.VelocityChange);
        info.isGrounded = false;
    }

    /// <summary>Puts the parts around the torso, moving with it; the aim and held weapon follow.</summary>
    internal void Pose()
    {
        var at = torso.position;
        if (!info.isDead)
            for (var i = 1; i < rigidbodies.Length; i++)
            {
                var r = rigidbodies[i];
                var p = at + pose[i];
                r.position = p;
                r.transform.position = p;
                r.velocity = torso.velocity;
            }
        if (aim) aim.position = at;
        if (weapons) weapons.position = at + AimDirection * HoldDistance;
    }

    /// <summary>Death: the parts fall loose with the speed they had.</summary>
    internal void GoLimp()
    {
        for (var i = 1; i < rigidbodies.Length; i++)
        {
            rigidbodies[i].isKinematic = false;
            rigidbodies[i].velocity = torso.velocity;
        }
    }

    /// <summary>Revival: still, and posed again.</summary>
    internal void Stand()
    {
        foreach (var r in rigidbodies) { r.isKinematic = r != torso; r.velocity = Vector3.zero; }
        Pose();
    }

    void FixedUpdate()
    {
        // Sideways speed dies away, fast on the ground; nothing leaves the fighters' plane.
        for (var i = 0; i < rigidbodies.Length; i++)
        {
            var r = rigidbodies[i];
            if (r.isKinematic) continue;
            var v = r.velocity;
            v.x = 0f;
            v.z /= 1f + (OnGround(i) ? GroundFriction : AirDrag) * Time.fixedDeltaTime;
            r.velocity = v;
        }
        Pose();
    }

    void Update()
    {
        info.isGrounded = OnGround(0) && torso.velocity.y <= 0.01f;
        info.sinceGrounded = info.isGrounded ? 0f : info.sinceGrounded + Time.deltaTime;
    }

    void LateUpdate()
    {
        Pose();
        // Limbs are drawn from the torso to each part; the torso's own line runs up its middle.
        var at = torso.position;
        for (var i = 0; i < lines.Length; i++)
        {
            if (!lines[i] || lines[i].positionCount < 2) continue;
            var r = colliders[i].radius;
            lines[i].SetPosition(0, i == 0 ? at - Vector3.up * r : at);
            lines[i].SetPosition(1, i == 0 ? at + Vector3.up * r : rigidbodies[i].position);
        }
    }
}

/// <summary>Health: hits lower it, and at 0 the fighter dies.</summary>
public class HealthHandler : MonoBehaviour
{
    public const float MaxHealth = 100f;
    public float health = MaxHealth;
    /// <summary>Seconds since the last hit.</summary>
    public float sinceDamage = 100f;
    /// <summary>Network play's guard on who may finish a fighter; the stand-in has no network play.</summary>
    bool canBeKilledWithoutOwnership;

    CharacterInformation info;

    void Awake() => info = GetComponent<CharacterInformation>();

    void Update() => sinceDamage += Time.deltaTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage, Controller damager, DamageType dmgType, bool particles, Vector3 hitPosition, Vector3 hitDirection)
    {
        if (!info || info.isDead) return;
        health -= damage;
        sinceDamage = 0f;
        foreach (var f in GetComponentsInChildren<SetColorWhenDamaged>()) f.Flash();
        if (health <= 0f) Die();
    }

    void Die()
    {
        health = 0f;
        info.isDead = true;
        GetComponent<Controller>().SetControl(false);
        GetComponent<Fighting>().Dissarm();
        GetComponent<Movement>().GoLimp();
    }

    internal void Revive()
    {
        health = MaxHealth;
        info.isDead = false;
        GetComponent<Controller>().SetControl(true);
        GetComponent<Movement>().Stand();
    }
}

/// <summary>A part of the body that can be hit; the damage goes to its fighter.</summary>
public class BodyPart : MonoBehaviour
{
    public void TakeDamageWithParticle(float damage, Vector3 point, Vector3 dir, Controller damager, DamageType type)
    {
        var health = GetComponentInParent<HealthHandler>();
        if (health) health.TakeDamage(damage, damager, type, true, point, dir);
    }
}

public class Head : MonoBehaviour { }
public class Torso : MonoBehaviour { }
public class LeftHand : MonoBehaviour { }
public class RightHand : MonoBehaviour { }

/// <summary>Its forward is where the fighter aims.</summary>
public class AimTarget : MonoBehaviour { }

/// <summary>
/// Flashes its part white for a moment when the fighter is hit, then puts back startMat (or
/// startColor on a sprite).
/// </summary>
public class SetColorWhenDamaged : MonoBehaviour
{
    public Material startMat;
    public Color startColor = Color.white;

    const float FlashTime = 0.2f;
    Renderer look;
    SpriteRenderer sprite;
    Material flashMat;
    bool ready;
    float until = -1f;

    void Start() => Ready();

    /// <summary>Finds the renderer; a start material or colour not set yet is the part's own.</summary>
    void Ready()
    {
        if (ready) return;
        ready = true;
        look = GetComponent<Renderer>();
        sprite = GetComponent<SpriteRenderer>();
        if (sprite) startColor = sprite.color;
        else if (!startMat && look) startMat = look.sharedMaterial;
    }

    internal void Flash()
    {
        Ready();
        until = Time.time + FlashTime;
        if (sprite) { sprite.color = Color.white; return; }
        if (!look) return;
        var from = startMat ? startMat : look.sharedMaterial;
        if (!flashMat && from) flashMat = new Material(from) { name = "Flash", color = Color.white };
        look.sharedMaterial = flashMat;
    }

    void Update()
    {
        if (until < 0f || Time.time < until) return;
        until = -1f;
        if (sprite) sprite.color = startColor;
        else if (look) look.sharedMaterial = startMat;
    }
}

/// <summary>Holding, dropping and using weapons, and punching with empty hands.</summary>
public class Fighting : MonoBehaviour
{
    /// <summary>The held weapon, or null.</summary>
    public Weapon weapon;
    /// <summary>Seconds since the last punch or swing.</summary>
    public float sincePunch = 100f;
    /// <summary>How hard a punch pushes; swings scale it by the weapon's swingForceMultiplier.</summary>
    public float punchForce = 6f;

    const float PunchTime = 0.25f, PunchReach = 1.2f, PunchDamage = 10f, SwingReach = 2.2f;

    Controller me;
    CharacterInformation info;
    Movement movement;
    Weapons weapons;

    void Awake()
    {
        me = GetComponent<Controller>();
        info = GetComponent<CharacterInformation>();
        movement = GetComponent<Movement>();
        weapons = GetComponentInChildren<Weapons>(true);
    }

    void Update() => sincePunch += Time.deltaTime;

    /// <summary>Takes weapon child i in hand; the pickup go, if given, is used up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickUpWeapon(int i, GameObject go)
    {
        if (!info || info.isDead || !weapons || i < 0 || i >= weapons.transform.childCount) return;
        var w = weapons.transform.GetChild(i).GetComponent<Weapon>();
        if (!w) return;
        if (weapon && weapon != w) weapon.gameObject.SetActive(false);
        weapon = w;
        w.gameObject.SetActive(true);
        w.sinceShot = 100f;
        if (!go) return;
        var pickup = go.GetComponent<WeaponPickUp>();
        if (pickup) pickup.taken = true;
        Destroy(go);
    }

    /// <summary>Lets go of the held weapon: it lands in the world as a pickup (thrown along the aim with addForce).</summary>
    public void ThrowWeapon(bool addForce)
    {
        if (!weapon) return;
        var w = weapon;
        Dissarm();
        var pickup = WeaponPickUp.Create(w.gameObject, IndexOf(w), w.transform.position);
        pickup.droppedBy = this;
        var body = pickup.GetComponent<Rigidbody>();
        if (addForce && body) body.velocity = movement.AimDirection * 8f + Vector3.up * 3f;
    }

    int IndexOf(Weapon w)
    {
        for (var i = 0; i < weapons.transform.childCount; i++)
            if (weapons.transform.GetChild(i) == w.transform) return i;
        return -1;
    }

    /// <summary>Empties the hands; the weapon is gone.</summary>
    public void Dissarm()
    {
        if (weapon) weapon.gameObject.SetActive(false);
        weapon = null;
    }

    /// <summary>Shoots the held gun, swings the held melee weapon, or punches.</summary>
    public void Attack()
    {
        if (!info || info.isDead) return;
        var dir = movement.AimDirection;
        if (weapon && weapon.isGun) { weapon.Fire(dir); return; }
        if (sincePunch < (weapon ? Mathf.Max(weapon.cd, weapon.swingTime) : PunchTime)) return;
        sincePunch = 0f;
        Strike(dir, weapon ? SwingReach : PunchReach, weapon ? weapon.damage : PunchDamage,
            punchForce * (weapon ? weapon.swingForceMultiplier : 1f));
    }

    /// <summary>Hits every other fighter within reach ahead once, and pushes it.</summary>
    void Strike(Vector3 dir, float reach, float damage, float push)
    {
        var done = new List<Transform>();
        foreach (var c in Physics.OverlapSphere(movement.Torso.position + dir * (reach * 0.5f), reach * 0.6f))
        {
            var part = c ? c.GetComponent<BodyPart>() : null;
            if (!part) continue;
            var root = part.transform.root;
            if (root == transform.root || done.Contains(root)) continue;
            done.Add(root);
            part.TakeDamageWithParticle(damage, c.transform.position, dir, me, DamageType.Default);
            var torso = root.GetComponentInChildren<Torso>(true);
            var body = torso ? torso.GetComponent<Rigidbody>() : null;
            if (body) body.AddForce(dir * push + Vector3.up * (push * 0.3f), ForceMode.VelocityChange);
        }
    }
}
