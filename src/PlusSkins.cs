/*
 * Holds a fixed table of fighter skins, each a SkinDef with a name, a blurb, a colour mode, and
 * hat and cape colours written as six-digit hex through C. BodyColor turns a skin's Mode into the
 * colour to draw this frame: modes 1 to 5 animate from Time.time and a per-fighter seed, and any
 * other mode returns Main unchanged. IndexOf and Get turn a saved name or any integer back into a
 * table entry, and neither fails on an out-of-range input.
 */
using UnityEngine;

namespace StickFightPlus
{
    internal static class PlusSkins
    {
        /// <summary>
        /// Reads exactly the first six characters as RRGGBB hex pairs and divides each by 255, so
        /// "80" becomes 128/255 ≈ 0.502; alpha is always 1. A string shorter than six characters
        /// makes Substring throw, and a leading # or any other non-hex character makes int.Parse
        /// throw, both during the static initialisation of All.
        /// </summary>
        private static Color C(string hex)
        {
            int r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>
        /// Order matters: entry 0 is what IndexOf returns for an unknown name, and Get wraps over
        /// the 17 entries. Mode picks a BodyColor case; modes 1 to 4 never read Main there, while
        /// mode 5 flickers away from Main.
        /// </summary>
        public static readonly SkinDef[] All = new SkinDef[]
        {
            new SkinDef { Name = "Normal", Blurb = "The colour the game picked.", Mode = 0, Main = Color.white },
            new SkinDef { Name = "Gold", Blurb = "Golden fighter with a crown and a gold cape.", Mode = 0, Main = C("FFD24A"), Hat = "crown", HatColor = C("FFB300"), Cape = true, CapeColor = C("FFE9A3") },
            new SkinDef { Name = "Rainbow", Blurb = "Every colour at once, top hat and rainbow cape.", Mode = 1, Main = Color.white, Hat = "tophat", HatColor = Color.white, Cape = true, CapeColor = Color.white, RainbowHat = true },
            new SkinDef { Name = "Lava", Blurb = "Glowing hot with horns and a fire cape.", Mode = 2, Main = C("FF5A1F"), Hat = "horns", HatColor = C("2A1208"), Cape = true, CapeColor = C("FF7A18") },
            new SkinDef { Name = "Galaxy", Blurb = "Space colours, a wizard hat and spinning stars.", Mode = 3, Main = C("2B1466"), Hat = "wizardhat", HatColor = C("1B0F3D"), Cape = true, CapeColor = C("7C4DFF"), Stars = true },
            new SkinDef { Name = "Forge", Blurb = "A blacksmith robot with a steel hard hat.", Mode = 0, Main = C("C8721E"), Hat = "hardhat", HatColor = C("9AA3AD"), Cape = true, CapeColor = C("E07B1F") },
            new SkinDef { Name = "Echo", Blurb = "A bouncy sound robot with an antenna.", Mode = 0, Main = C("22D3EE"), Hat = "antenna", HatColor = C("0E7490"), Cape = true, CapeColor = C("A5F8FF") },
            new SkinDef { Name = "Ninja", Blurb = "All black with a red ninja headband.", Mode = 0, Main = C("141414"), Hat = "headband", HatColor = C("E11D48") },
            new SkinDef { Name = "Knight", Blurb = "Shiny steel with a plumed helmet.", Mode = 0, Main = C("B8C2CC"), Hat = "helmet", HatColor = C("6B7785"), Cape = true, CapeColor = C("1E3A8A") },
            new SkinDef { Name = "Pirate", Blurb = "Arr! Red coat and a pirate hat.", Mode = 0, Main = C("B91C1C"), Hat = "pirate", HatColor = C("111111"), Cape = true, CapeColor = C("7F1D1D") },
            new SkinDef { Name = "Ice", Blurb = "Frozen blue with an ice crown.", Mode = 0, Main = C("93E1FF"), Hat = "crown", HatColor = C("E0F7FF"), Cape = true, CapeColor = C("BDEBFF"), Stars = true },
            new SkinDef { Name = "Toxic", Blurb = "Glowing green slime fighter.", Mode = 4, Main = C("4ADE80"), Hat = "horns", HatColor = C("14532D"), Cape = true, CapeColor = C("A3E635") },
            new SkinDef { Name = "Shadow", Blurb = "Dark and flickery, like a ghost.", Mode = 5, Main = C("1A1424"), Hat = "wizardhat", HatColor = C("0B0712"), Cape = true, CapeColor = C("2E1A47") },
            new SkinDef { Name = "Robot", Blurb = "A metal robot with a glowing visor.", Mode = 0, Main = C("9CA3AF"), Hat = "visor", HatColor = C("22D3EE") },
            new SkinDef { Name = "Angel", Blurb = "White wings-cape and a golden halo.", Mode = 0, Main = C("F8FAFC"), Hat = "halo", HatColor = C("FFD54A"), Cape = true, CapeColor = Color.white },
            new SkinDef { Name = "Blaze", Blurb = "Fiery orange with flames on top.", Mode = 2, Main = C("FF7A2E"), Hat = "spark", HatColor = C("FFE4D6"), Cape = true, CapeColor = C("F0A07E") },
            new SkinDef { Name = "Nova", Blurb = "Starry blue with a glowing star halo.", Mode = 3, Main = C("3B82F6"), Hat = "halo", HatColor = C("E6FFF7"), Cape = true, CapeColor = C("1E40AF") }
        };

        // the colour a skin shows right now (changes with time for effect skins)
        public static Color BodyColor(SkinDef s, int seed)
        {
            // The seed offsets each fighter's noise sample or wave phase, so fighters wearing the
            // same effect skin animate out of step.
            switch (s.Mode)
            {
                case 1: // rainbow
                    return PlusDraw.Rainbow(0.25f, seed * 0.17f);
                case 2: // lava: orange glow with sudden flashes
                    // Mathf.PerlinNoise gives roughly 0 to 1, so f sweeps between the dark red and
                    // the yellow end. While the second, faster sample stays above 0.78, a 35%
                    // white flash is blended in.
                    float f = Mathf.PerlinNoise(Time.time * 2.4f, seed * 3.1f);
                    Color lava = Color.Lerp(new Color(0.55f, 0.07f, 0.02f), new Color(1f, 0.82f, 0.15f), f);
                    if (Mathf.PerlinNoise(Time.time * 5f, seed * 7.3f) > 0.78f)
                        lava = Color.Lerp(lava, Color.white, 0.35f);
                    return lava;
                case 3: // galaxy: deep violet and indigo, with star blinks
                    // The sine is remapped to 0..1 with a period of about 7 seconds (2π / 0.9); at
                    // sin = 0 the colour sits halfway between the two violets. The 0.85 noise
                    // threshold makes these blinks rarer than the lava flashes.
                    float g2 = Mathf.Sin(Time.time * 0.9f + seed) * 0.5f + 0.5f;
                    Color gal = Color.Lerp(new Color(0.11f, 0.06f, 0.25f), new Color(0.55f, 0.30f, 1f), g2);
                    if (Mathf.PerlinNoise(Time.time * 6f, seed * 2.7f) > 0.85f)
                        gal = Color.Lerp(gal, new Color(0.9f, 0.95f, 1f), 0.6f);
                    return gal;
                case 4: // toxic: sickly green pulse
                    // A faster pulse between dark and bright green, with a period of about 1.6
                    // seconds (2π / 4).
                    return Color.Lerp(new Color(0.1f, 0.45f, 0.1f), new Color(0.7f, 1f, 0.3f),
                        Mathf.Sin(Time.time * 4f + seed) * 0.5f + 0.5f);
                case 5: // shadow: near black with flickers that pass through
                    // Unlike the other effect modes, this one starts from the skin's own Main
                    // colour and only blends halfway toward purple while the noise is above 0.7.
                    Color sh = s.Main;
                    if (Mathf.PerlinNoise(Time.time * 8f, seed * 1.9f) > 0.7f)
                        sh = Color.Lerp(sh, new Color(0.6f, 0.4f, 0.9f), 0.5f);
                    return sh;
                default:
                    return s.Main;
            }
        }

        public static int IndexOf(string name)
        {
            // Uses an exact, case-sensitive match, and the first match wins; an unknown or null
            // name gives 0, the Normal skin.
            for (int i = 0; i < All.Length; i++) if (All[i].Name == name) return i;
            return 0;
        }

        public static SkinDef Get(int i)
        {
            // The double modulo keeps negative indices in range: with 17 skins, Get(-1) is (-1 +
            // 17) % 17 = 16, the last entry, and Get(17) is 0.
            return All[((i % All.Length) + All.Length) % All.Length];
        }
    }
}
