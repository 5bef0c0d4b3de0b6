/*
 * Holds the fixed list of skins (colours, hat, cape and an animation mode) and works out a
 * fighter's body colour each frame. Get wraps any index, negative ones included, into that list.
 * BodyColor switches on the skin's Mode: mode 1 uses PlusDraw.Rainbow, modes 2 and 3 animate from
 * Time.time with Perlin noise or a sine wave, and all other modes return the fixed Main colour.
 * The seed shifts the animation's phase or noise row, so two fighters with the same skin need not
 * match.
 */
using System.Globalization;
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>A skin: colours, shapes and animation.</summary>
    internal static class PlusSkins
    {
        /// <summary>
        /// Reads the first six characters as RRGGBB hex pairs, so "FFB300" gives r=255, g=179, b=0,
        /// which is (1, 0.70, 0). A string shorter than six characters makes Substring throw.
        /// </summary>
        private static Color C(string hex)
        {
            int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            return new Color(r / 255f, g / 255f, b / 255f);
        }

        public static readonly SkinDef[] All = new SkinDef[]
        {
            new SkinDef { Name = "Normal", Blurb = "The colour the game picked.", Mode = 0, Main = Color.white },

            new SkinDef { Name = "Gold", Blurb = "Golden fighter with a crown and a gold cape.",
                Mode = 0, Main = C("FFD24A"), Hat = "crown", HatColor = C("FFB300"),
                Cape = true, CapeColor = C("FFE9A3") },

            new SkinDef { Name = "Rainbow", Blurb = "Every colour at once, top hat and rainbow cape.",
                Mode = 1, Main = Color.white, Hat = "tophat", HatColor = Color.white,
                Cape = true, CapeColor = Color.white, RainbowHat = true },

            new SkinDef { Name = "Lava", Blurb = "Glowing hot with horns and a fire cape.",
                Mode = 2, Main = C("FF5A1F"), Hat = "horns", HatColor = C("2A1208"),
                Cape = true, CapeColor = C("FF7A18") },

            new SkinDef { Name = "Galaxy", Blurb = "Space colours, a wizard hat and spinning stars.",
                Mode = 3, Main = C("2B1466"), Hat = "wizardhat", HatColor = C("1B0F3D"),
                Cape = true, CapeColor = C("7C4DFF"), Stars = true },

            new SkinDef { Name = "Forge", Blurb = "A blacksmith robot with a steel hard hat.",
                Mode = 0, Main = C("C8721E"), Hat = "hardhat", HatColor = C("9AA3AD"),
                Cape = true, CapeColor = C("E07B1F") },

            new SkinDef { Name = "Echo", Blurb = "A bouncy sound robot with an antenna.",
                Mode = 0, Main = C("22D3EE"), Hat = "antenna", HatColor = C("0E7490"),
                Cape = true, CapeColor = C("A5F8FF") },
        };

        public static SkinDef Get(int i)
        {
            // Wraps both ways: with 7 skins, i=-1 gives -1%7=-1, then +7=6, so the last skin; i=9
            // gives 2.
            return All[((i % All.Length) + All.Length) % All.Length];
        }

        /// <summary>Body colour at this instant. Animated skins change every frame.</summary>
        public static Color BodyColor(SkinDef s, int seed)
        {
            switch (s.Mode)
            {
                case 1: // rainbow / every colour
                    return PlusDraw.Rainbow(0.25f, seed * 0.17f);

                case 2: // lava: glowing, with sparks
                    // Heat slides from dark red to yellow as the noise moves.
                    float heat = Mathf.PerlinNoise(Time.time * 2.4f, seed * 3.1f);
                    Color lava = Color.Lerp(new Color(0.55f, 0.07f, 0.02f), new Color(1f, 0.82f, 0.15f), heat);
                    // A faster second noise stream crosses 0.78 only briefly, lifting the colour
                    // 35% towards white as short sparks.
                    if (Mathf.PerlinNoise(Time.time * 5f, seed * 7.3f) > 0.78f)
                        lava = Color.Lerp(lava, Color.white, 0.35f);
                    return lava;

                case 3: // galaxy: deep space with cool twinkles
                    // Maps the sine onto 0..1, so the colour swings between dark and light violet
                    // about every 7 seconds (2π/0.9).
                    float drift = Mathf.Sin(Time.time * 0.9f + seed) * 0.5f + 0.5f;
                    Color space = Color.Lerp(new Color(0.11f, 0.06f, 0.25f), new Color(0.55f, 0.30f, 1.00f), drift);
                    // Noise above 0.85 is rare, so the near-white flash reads as a twinkle.
                    if (Mathf.PerlinNoise(Time.time * 6f, seed * 2.7f) > 0.85f)
                        space = Color.Lerp(space, new Color(0.9f, 0.95f, 1.0f), 0.6f);
                    return space;

                default:
                    return s.Main;
            }
        }
    }
}
