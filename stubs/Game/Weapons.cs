// Stand-in for the host game's weapons, loose weapon pickups and bullets (plain stand-in).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Holds a fighter's weapons as inactive children named "index Name"; the held one is active.</summary>
public class Weapons : MonoBehaviour { }

/// <summary>Marks a weapon's muzzle, where its bullets start.</summary>
public class Shoot : MonoBehaviour { }

/// <summary>One weapon's numbers: a gun fires its projectile, a melee weapon swings.</summary>
public class Weapon : MonoBehaviour
{
    /// <summary>Seconds since the last shot.</summary>
    public float sinceShot = 100f;
    public bool isGun;
    /// <summary>The bullet prefab a gun fires.</summary>
    public GameObject projectile;
    /// <summary>Seconds between shots or swings.</summary>
    public float cd = 0.3f;
    /// <summary>How far a shot may stray, in radians either way.</summary>
    public float spread;
    public int startBullets = 10;
    public bool fullAuto;
    public float screenShakeAmount = 1f;
    public float recoil = 1f;
    /// <summary>How hard a shot pushes its holder's torso back.</summary>
    public float torsoRecoil = 1f;
    /// <summary>How long a swing takes.</summary>
    public float swingTime;
    /// <summary>What a swing deals.</summary>
    public float damage;
    public float swingForceMultiplier = 1f;
    /// <summary>Walking speed while holding it.</summary>
    public float movementMultiplier = 1f;
    public bool isBossOnly;
    public float loseWeaponAfter;
    public bool loseWeaponOnReload;
    public int switchToWeaponOnDisable = -1;
    public float cantShootNextFor;
    public bool isCharged;
    public bool isEnergyBased;
    public float secondsOfUse;
    public int shotsBeforeReload;
    public bool shootAllBullets;

    void Update() => sinceShot += Time.deltaTime;

    /// <summary>A trigger pull: one shot from the muzzle along dir, unless the weapon is still cooling down.</summary>
    internal void Fire(Vector3 dir)
    {
        if (sinceShot < cd || !projectile) return;
        sinceShot = 0f;
        var muzzle = GetComponentInChildren<Shoot>(true);
        var stray = Quaternion.AngleAxis(Random.Range(-spread, spread) * Mathf.Rad2Deg, Vector3.right);
        Shoot(null, false, stray * dir, muzzle ? muzzle.transform.position : transform.position, 0);
    }

    /// <summary>
    /// Fires one projectile from shootPosition along shootDirection (or at target when given) for
    /// the fighter holding the weapon. An extra shot has no recoil and no screen shake.
    /// </summary>
    public void Shoot(Transform target, bool extraShot, Vector3 shootDirection, Vector3 shootPosition, ushort syncIndex)
    {
        if (!projectile) return;
        var dir = target ? target.position - shootPosition : shootDirection;
        dir.x = 0f;
        dir = dir.sqrMagnitude < 1e-6f ? Vector3.forward : dir.normalized;
        var holder = GetComponentInParent<Controller>();
        var go = Instantiate(projectile, shootPosition, ProjectileCollision.Facing(dir));
        var hit = go.GetComponent<ProjectileCollision>();
        if (hit) hit.damager = holder;
        if (extraShot) return;
        var torso = holder ? holder.GetComponentInChildren<Torso>(true) : null;
        var body = torso ? torso.GetComponent<Rigidbody>() : null;
        if (body) body.AddForce(-dir * torsoRecoil, ForceMode.VelocityChange);
        if (ScreenshakeHandler.Instance) ScreenshakeHandler.Instance.AddShake(dir * (screenShakeAmount * 0.1f));
    }
}

/// <summary>A weapon lying loose in the world; a living fighter that touches it picks up weapon child id.</summary>
public class WeaponPickUp : MonoBehaviour
{
    public int id;
    /// <summary>Set once a fighter has it, so nobody else takes it before it is gone.</summary>
    internal bool taken;
    /// <summary>The fighter that let go of it, who can't take it back at once.</summary>
    internal Fighting droppedBy;
    float since;

    const float Radius = 0.4f, Settle = 0.5f, KeepAway = 2f;

    /// <summary>A loose, active copy of the weapon model at a point, falling to the ground.</summary>
    internal static WeaponPickUp Create(GameObject model, int id, Vector3 at)
    {
        var go = Instantiate(model, at, Quaternion.identity);
        var words = model.name.Split(new[] { ' ' }, 2);
        go.name = words.Length == 2 && int.TryParse(words[0], out _) ? words[1] : model.name;
        go.layer = 0;
        go.SetActive(true);
        var w = go.GetComponent<Weapon>();
        if (w) Destroy(w);
        var pickup = go.AddComponent<WeaponPickUp>();
        pickup.id = id;
        var body = go.AddComponent<Rigidbody>();
        body.drag = 1f;
        var col = go.AddComponent<Collider>();
        col.radius = Radius;
        col.isTrigger = true;
        return pickup;
    }

    void FixedUpdate()
    {
        // A trigger isn't held up by the ground, so the pickup stops on it here.
        var body = GetComponent<Rigidbody>();
        if (!body) return;
        float dt = Time.fixedDeltaTime;
        var p = body.position;
        var v = body.velocity;
        body.useGravity = p.y + (v.y + Physics.gravity.y * dt) * dt > Radius;
        if (body.useGravity) return;
        v.y = 0f;
        v.z /= 1f + 8f * dt;
        body.velocity = v;
        p.y = Radius;
        body.position = p;
        transform.position = p;
    }

    void Update()
    {
        // A weapon just dropped or thrown waits a moment before it can be taken.
        since += Time.deltaTime;
        if (taken || since < Settle) return;
        foreach (var c in Physics.OverlapSphere(transform.position, Radius))
        {
            var part = c ? c.GetComponent<BodyPart>() : null;
            if (!part) continue;
            var info = part.GetComponentInParent<CharacterInformation>();
            var fighting = part.GetComponentInParent<Fighting>();
            if (!fighting || !info || info.isDead || fighting == droppedBy && since < KeepAway) continue;
            fighting.PickUpWeapon(id, gameObject);
            return;
        }
    }
}

/// <summary>A bullet's hit: damages the fighter it strikes, bounces while it can, else is gone.</summary>
public class ProjectileCollision : MonoBehaviour
{
    public Controller damager;
    public float damage = 20f;
    /// <summary>Push on the part that is hit.</summary>
    public float force = 8f;
    /// <summary>Push on the torso of the fighter that is hit.</summary>
    public float torsoForce = 6f;
    ProjectileBounce bounce;

    const float Life = 5f;

    internal static Quaternion Facing(Vector3 dir) =>
        Quaternion.LookRotation(dir, Mathf.Abs(dir.y) > 0.9f ? Vector3.forward : Vector3.up);

    /// <summary>
    /// The bullet skips the layer the game gives its shooter (12 for AI, else 8 + playerID, as
    /// SetCollision does) unless its mask is fixed, and lasts a few seconds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        bounce = GetComponent<ProjectileBounce>();
        var fwd = GetComponent<RayCastForward>();
        if (fwd && damager && !fwd.dontChangeMask) fwd.mask = ~(1 << (damager.isAI ? 12 : 8 + damager.playerID));
        Destroy(gameObject, Life);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitObject(RaycastHit hit)
    {
        var dir = transform.forward;
        var part = hit.collider ? hit.collider.GetComponent<BodyPart>() : null;
        if (part)
        {
            part.TakeDamageWithParticle(damage, hit.point, dir, damager, DamageType.Default);
            var body = hit.collider.attachedRigidbody;
            if (body && !body.isKinematic) body.AddForce(dir * force, ForceMode.VelocityChange);
            var torso = part.transform.root.GetComponentInChildren<Torso>(true);
            var torsoBody = torso ? torso.GetComponent<Rigidbody>() : null;
            if (torsoBody && torsoBody != body) torsoBody.AddForce(dir * torsoForce, ForceMode.VelocityChange);
            Destroy(gameObject);
            return;
        }
        if (bounce && bounce.bounces > 0) { bounce.Bounce(hit); return; }
        Destroy(gameObject);
    }
}

/// <summary>Flies a bullet straight along its forward each frame, ray-casting ahead with its mask; the ground stops it too.</summary>
public class RayCastForward : MonoBehaviour
{
    public float speed = 50f;
    /// <summary>Layers the bullet can hit.</summary>
    public int mask = ~0;
    /// <summary>Keeps the mask as it is when the bullet starts.</summary>
    public bool dontChangeMask;
    ProjectileCollision collision;

    void Awake() => collision = GetComponent<ProjectileCollision>();

    void Update()
    {
        float step = speed * Time.deltaTime;
        var from = transform.position;
        var dir = transform.forward;
        foreach (var hit in Physics.RaycastAll(from, dir, step, mask))
        {
            if (!hit.collider || hit.collider.isTrigger || hit.transform.IsChildOf(transform)) continue;
            if (collision) collision.HitObject(hit);
            return;
        }
        var to = from + dir * step;
        if (to.y < 0f && dir.y < 0f)
        {
            var point = from + dir * (from.y / -dir.y);
            if (collision) collision.HitObject(new RaycastHit { point = point, normal = Vector3.up, distance = (point - from).magnitude });
            return;
        }
        transform.position = to;
    }
}

/// <summary>Lets a bullet bounce off what it hits, a number of times.</summary>
public class ProjectileBounce : MonoBehaviour
{
    public int bounces = 3;
    /// <summary>After a bounce the bullet can hit its own shooter too.</summary>
    public bool loseTeamOnBounce;
    /// <summary>Linked where the bullet prefab is built; a bounce added later has none of them.</summary>
    internal RayCastForward rayCaster;
    internal ProjectileCollision collision;
    internal UnityEvent bounceEvent;

    /// <summary>Tells the bounce's listeners, uses up a bounce and turns the bullet about the hit's normal.</summary>
    internal void Bounce(RaycastHit hit)
    {
        bounceEvent.Invoke();
        bounces--;
        var n = hit.normal;
        var d = transform.forward;
        d -= 2f * Vector3.Dot(d, n) * n;
        d.x = 0f;
        if (d.sqrMagnitude < 1e-6f) d = n;
        transform.position = hit.point + n * 0.01f;
        transform.rotation = ProjectileCollision.Facing(d.normalized);
        if (loseTeamOnBounce) rayCaster.mask = ~0;
    }
}
