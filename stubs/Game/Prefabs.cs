// Stand-in for the host game's fighter and bullet prefabs, built in code as assets (plain stand-in).
using UnityEngine;
using UnityEngine.Events;

/// <summary>Builds the fighter prefab, its weapons and their bullets.</summary>
internal static class Prefabs
{
    internal static Material Colour(string name, Color c)
    {
        var shader = Shader.Find("Standard");
        var m = shader ? new Material(shader) : new Material(Shader.Find("Diffuse"));
        m.name = name;
        m.color = c;
        return m;
    }

    /// <summary>A new object placed under parent, so it is an asset like the parent before any component is added.</summary>
    static GameObject Child(Transform parent, string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        return go;
    }

    /// <summary>
    /// The fighter: a root with Controller, CharacterInformation, Fighting, Movement and
    /// HealthHandler; the body parts Torso, Head, LeftHand and RightHand; AimTarget; and Weapons
    /// with every weapon, inactive.
    /// </summary>
    internal static GameObject Fighter()
    {
        var root = GameObject.CreatePrefab("Player");
        var t = root.transform;
        var white = Colour("Fighter", Color.white);
        Part<Torso, LineRenderer>(t, "Torso", Vector3.zero, 0.5f, white);
        Part<Head, SpriteRenderer>(t, "Head", new Vector3(0f, 0.9f, 0f), 0.35f, white);
        Part<LeftHand, MeshRenderer>(t, "LeftHand", new Vector3(0f, 0.1f, -0.55f), 0.2f, white);
        Part<RightHand, MeshRenderer>(t, "RightHand", new Vector3(0f, 0.1f, 0.55f), 0.2f, white);
        Child(t, "AimTarget", Vector3.zero).AddComponent<AimTarget>();
        var weapons = Child(t, "Weapons", new Vector3(0f, 0f, 0.8f));
        weapons.AddComponent<Weapons>();
        AddWeapons(weapons.transform);
        root.AddComponent<CharacterInformation>();
        root.AddComponent<HealthHandler>();
        root.AddComponent<Movement>();
        root.AddComponent<Fighting>();
        root.AddComponent<Controller>();
        return root;
    }

    /// <summary>A body part drawn by its renderer: the torso a line, the head a sprite, the fists meshes.</summary>
    static void Part<T, TLook>(Transform root, string name, Vector3 at, float radius, Material colour) where T : Component where TLook : Renderer
    {
        var go = Child(root, name, at);
        go.AddComponent<T>();
        var body = go.AddComponent<Rigidbody>();
        body.isKinematic = typeof(T) != typeof(Torso);
        // The air slows a whole fighter, so a jump or a push dies away as it does in the game.
        body.drag = body.isKinematic ? 0f : 1.5f;
        go.AddComponent<Collider>().radius = radius;
        go.AddComponent<BodyPart>();
        var look = go.AddComponent<TLook>();
        look.sharedMaterial = colour;
        if (look is LineRenderer line)
        {
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.startWidth = line.endWidth = 0.2f;
        }
        go.AddComponent<SetColorWhenDamaged>();
    }

    static void AddWeapons(Transform weapons)
    {
        var gunMetal = new Color(0.3f, 0.3f, 0.35f);
        var brass = new Color(1f, 0.85f, 0.3f);
        Gun(weapons, "Pistol", gunMetal, 0.3f, 0.02f, 12, false, 1f, 2f, Bullet("Pistol Bullet", 60f, 20f, 8f, 0, 0.15f, brass));
        Gun(weapons, "Revolver", gunMetal, 0.5f, 0.01f, 6, false, 2f, 3f, Bullet("Revolver Bullet", 70f, 35f, 12f, 0, 0.18f, brass));
        Gun(weapons, "Sniper", gunMetal, 1.2f, 0f, 5, false, 4f, 6f, Bullet("Sniper Bullet", 120f, 70f, 20f, 0, 0.2f, brass));
        Gun(weapons, "Uzi", gunMetal, 0.08f, 0.08f, 40, true, 0.5f, 1f, Bullet("Uzi Bullet", 55f, 8f, 4f, 0, 0.12f, brass));
        Gun(weapons, "Shotgun", gunMetal, 0.8f, 0.15f, 8, false, 3f, 4f, Bullet("Shotgun Pellet", 50f, 15f, 10f, 0, 0.15f, brass));
        Gun(weapons, "Bouncer", new Color(0.2f, 0.8f, 0.3f), 0.25f, 0.04f, 20, false, 1f, 2f, Bullet("Bouncer Ball", 40f, 12f, 6f, 5, 0.25f, new Color(0.3f, 1f, 0.4f)));
        Gun(weapons, "Black Hole", new Color(0.2f, 0.05f, 0.3f), 1.5f, 0f, 3, false, 1f, 3f, Bullet("Black Hole", 8f, 10f, 2f, 0, 0.6f, new Color(0.1f, 0f, 0.15f)));
        Gun(weapons, "Grenade Launcher", new Color(0.3f, 0.4f, 0.2f), 1f, 0.02f, 6, false, 2f, 5f, Bullet("Grenade", 25f, 40f, 18f, 2, 0.3f, new Color(0.3f, 0.45f, 0.2f)));
        Gun(weapons, "RPG", new Color(0.35f, 0.4f, 0.3f), 1.5f, 0f, 3, false, 5f, 8f, Bullet("Rocket", 30f, 60f, 25f, 0, 0.35f, new Color(0.8f, 0.3f, 0.1f)));
        Melee(weapons, "Sword", new Color(0.8f, 0.8f, 0.85f), 0.3f, 0.4f, 30f);
        Melee(weapons, "Golden Sword", new Color(1f, 0.8f, 0.1f), 0.35f, 0.45f, 45f);
        Melee(weapons, "Spear", new Color(0.6f, 0.45f, 0.25f), 0.4f, 0.5f, 35f);
        Melee(weapons, "Stick", new Color(0.5f, 0.35f, 0.2f), 0.25f, 0.35f, 15f);
        // A shield never swings: it only shoves.
        Melee(weapons, "Shield", new Color(0.55f, 0.6f, 0.7f), 0f, 0.6f, 0f);
    }

    /// <summary>A weapon child "index Name", inactive, with its muzzle and its own coloured renderer.</summary>
    static Weapon MakeWeapon(Transform weapons, string name, Color colour)
    {
        var go = Child(weapons, weapons.childCount + " " + name, Vector3.zero);
        go.SetActive(false);
        var w = go.AddComponent<Weapon>();
        go.AddComponent<MeshRenderer>().sharedMaterial = Colour(name, colour);
        Child(go.transform, "Shoot", Vector3.zero).AddComponent<Shoot>();
        return w;
    }

    static void Gun(Transform weapons, string name, Color colour, float cd, float spread, int bullets, bool auto,
        float kick, float shake, GameObject projectile)
    {
        var w = MakeWeapon(weapons, name, colour);
        w.isGun = true;
        w.projectile = projectile;
        w.cd = cd;
        w.spread = spread;
        w.startBullets = bullets;
        w.fullAuto = auto;
        w.recoil = kick;
        w.torsoRecoil = kick;
        w.screenShakeAmount = shake;
    }

    static void Melee(Transform weapons, string name, Color colour, float swingTime, float cd, float damage)
    {
        var w = MakeWeapon(weapons, name, colour);
        w.swingTime = swingTime;
        w.cd = cd;
        w.damage = damage;
        w.startBullets = 0;
    }

    /// <summary>A bullet prefab: flies at speed, hits for damage and force, bounces that many times; its first child is the visual.</summary>
    static GameObject Bullet(string name, float speed, float damage, float force, int bounces, float size, Color colour)
    {
        var go = GameObject.CreatePrefab(name);
        var visual = Child(go.transform, "Visual", Vector3.zero);
        visual.transform.localScale = new Vector3(size, size, size);
        visual.AddComponent<MeshRenderer>().sharedMaterial = Colour(name, colour);
        var hit = go.AddComponent<ProjectileCollision>();
        hit.damage = damage;
        hit.force = force;
        hit.torsoForce = force * 0.8f;
        var fwd = go.AddComponent<RayCastForward>();
        fwd.speed = speed;
        if (bounces > 0)
        {
            var bounce = go.AddComponent<ProjectileBounce>();
            bounce.bounces = bounces;
            bounce.rayCaster = fwd;
            bounce.collision = hit;
            bounce.bounceEvent = new UnityEvent();
        }
        return go;
    }
}
