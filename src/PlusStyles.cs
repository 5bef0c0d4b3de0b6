/*
 * Defines two read-only tables, fighting styles and super powers, with lookups that wrap any
 * integer index into range. Each entry holds numbers and text only; nothing here applies them to a
 * fighter.
 */
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>A fighting style: multipliers on movement and damage, plus extra jumps in the air.</summary>
    internal sealed class StyleDef
    {
        public string Name;
        public string Blurb;
        /// <summary>
        /// All multipliers start at 1 and AirJumps at 0, so an entry only lists what it changes.
        /// </summary>
        public float Speed = 1f, Jump = 1f, Punch = 1f, Armour = 1f, Hit = 1f;
        public int AirJumps;
    }

    internal sealed class SuperDef
    {
        public string Name;
        public string Blurb;
        public float Cooldown;
        public Color Col;
    }

    internal static class PlusStyles
    {
        /// <summary>
        /// Index 0, Normal, leaves every value at its default.
        /// </summary>
        public static readonly StyleDef[] Styles = new StyleDef[]
        {
            new StyleDef { Name = "Normal",   Blurb = "Plain Stick Fight." },
            new StyleDef { Name = "Ninja",    Blurb = "Fast + DOUBLE JUMP in the air.", Speed = 1.2f, Jump = 1.05f, AirJumps = 1, Armour = 1.1f },
            new StyleDef { Name = "Runner",   Blurb = "Super fast feet.", Speed = 1.5f, Armour = 1.1f },
            new StyleDef { Name = "Tank",     Blurb = "Takes way less damage, a bit slower.", Speed = 0.85f, Jump = 0.92f, Armour = 0.55f, Punch = 1.2f },
            new StyleDef { Name = "Jumper",   Blurb = "Huge jumps.", Jump = 1.45f },
            new StyleDef { Name = "Brawler",  Blurb = "Punches hit twice as hard.", Punch = 1.6f, Hit = 2f },
        };

        /// <summary>
        /// Index 0, None, stands for having no super.
        /// </summary>
        public static readonly SuperDef[] Supers = new SuperDef[]
        {
            new SuperDef { Name = "None",        Blurb = "No super power.", Cooldown = 1f, Col = Color.white },
            new SuperDef { Name = "Dash",        Blurb = "Zoom forward and knock people over.", Cooldown = 2.5f, Col = new Color(0.3f, 0.9f, 1f) },
            new SuperDef { Name = "Super Jump",  Blurb = "Rocket up into the sky.", Cooldown = 3f, Col = new Color(0.5f, 1f, 0.4f) },
            new SuperDef { Name = "Shield",      Blurb = "Nothing can hurt you for 2.5 seconds.", Cooldown = 7f, Col = new Color(0.45f, 0.6f, 1f) },
            new SuperDef { Name = "Slam",        Blurb = "Smash down and blast everyone away.", Cooldown = 5f, Col = new Color(1f, 0.55f, 0.15f) },
            new SuperDef { Name = "Teleport",    Blurb = "Blink to where you aim.", Cooldown = 3.5f, Col = new Color(0.8f, 0.4f, 1f) },
            new SuperDef { Name = "Fireball",    Blurb = "Throw a big fireball.", Cooldown = 2.2f, Col = new Color(1f, 0.4f, 0.1f) },
            new SuperDef { Name = "Freeze",      Blurb = "Freeze everyone close to you.", Cooldown = 10f, Col = new Color(0.6f, 0.95f, 1f) },
            new SuperDef { Name = "Thunder",     Blurb = "Lightning strikes the nearest enemy.", Cooldown = 9f, Col = new Color(1f, 0.95f, 0.3f) },
        };

        /// <summary>
        /// Wraps in both directions: with 6 styles, Style(7) is Ninja, and Style(-1) gives (-1 % 6)
        /// = -1, then (-1 + 6) % 6 = 5, Brawler.
        /// </summary>
        public static StyleDef Style(int i) { return Styles[((i % Styles.Length) + Styles.Length) % Styles.Length]; }
        /// <summary>
        /// Same wrap over 9 supers: Super(-1) is Thunder and Super(9) is None.
        /// </summary>
        public static SuperDef Super(int i) { return Supers[((i % Supers.Length) + Supers.Length) % Supers.Length]; }
    }
}
