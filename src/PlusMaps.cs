/*
 * Builds a fixed list of arena maps from chained ground slabs, props and spawn points, and writes
 * each into the game's custom level folder as a Level.bin save with a version marker and a drawn
 * preview image. It can also start a local match on one of them. Play hands the game only the
 * folder path, so a map must be installed before it is played. The list is filled once by the
 * static constructor and read by both Install and the thumbnail drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LevelEditor;

namespace StickFightPlus
{
    /// <summary>
    /// PLUS Maps - the 4-player map pack, saved as custom levels the game can load.
    /// </summary>
    internal static class PlusMaps
    {
        /// <summary>
        /// Written into each map folder as plus-version.txt; changing this string makes the next
        /// Install rewrite every map's Level.bin.
        /// </summary>
        public const string Version = "plus-2.0.0-maps-2";

        public static string Folder
        {
            // The folder may also hold levels the player made; each map gets a subfolder named
            // after its Name.
            get { return Path.Combine(Application.persistentDataPath, "CustomLevels"); }
        }

        public static string PathOf(PlusMap m)
        {
            return Path.Combine(Folder, m.Name);
        }

        public static readonly List<PlusMap> All;

        static PlusMaps()
        {
            // Each entry chains Ground slabs, named game pieces and Spawn coordinates onto a new
            // PlusMap; names double as folder names, so they must stay unique.
            All = new List<PlusMap>();

            All.Add(new PlusMap { Name = "PLUS Sky Islands", Blurb = "Jump between floating islands!", Theme = 1, Size = 13f }
                .Ground(-16f, -7f, 9f, 3f).Ground(0f, -9f, 12f, 3f).Ground(16f, -7f, 9f, 3f)
                .Ground(-8f, 0f, 7f, 1.6f).Ground(8f, 0f, 7f, 1.6f).Ground(0f, 6.5f, 6f, 1.6f)
                .Piece("BIG CRATE", 0f, -6f, 0f, 1f).Piece("Explosive Barrel", 0f, 8.5f, 90f, 1.2f)
                .Spawn(-16f, -3f, 16f, -3f, -8f, 3f, 8f, 3f));

            All.Add(new PlusMap { Name = "PLUS Mega Arena", Blurb = "The BIGGEST arena. Room for everyone!", Theme = 0, Size = 15f }
                .Ground(0f, -12f, 44f, 4f)
                .Ground(-13f, -3f, 9f, 1.4f).Ground(13f, -3f, 9f, 1.4f).Ground(0f, 3.5f, 10f, 1.4f)
                .Ground(-19f, 8f, 7f, 1.4f).Ground(19f, 8f, 7f, 1.4f)
                .Piece("CRATE", -6f, -9f, 0f, 1f).Piece("CRATE", 6f, -9f, 0f, 1f).Piece("BIG CRATE", 0f, -8.5f, 0f, 1f)
                .Spawn(-15f, -8f, 15f, -8f, -6f, -6f, 6f, -6f));

            All.Add(new PlusMap { Name = "PLUS Lava Tower", Blurb = "Climb the tower. The floor is lava!", Theme = 7, Size = 14f }
                .Ground(0f, -11f, 14f, 3f).Ground(-8f, -4f, 8f, 1.4f).Ground(8f, -4f, 8f, 1.4f)
                .Ground(0f, 2.5f, 10f, 1.4f).Ground(-10f, 8.5f, 6f, 1.4f).Ground(10f, 8.5f, 6f, 1.4f)
                .Piece("Spike", -6.2f, -9.1f, 270f, 1f).Piece("Spike", 6.2f, -9.1f, 270f, 1f)
                .Piece("Explosive Barrel", -8f, -2.5f, 90f, 1.2f).Piece("Explosive Barrel", 8f, -2.5f, 90f, 1.2f)
                .Spawn(-3f, -8f, 3f, -8f, -8f, -1f, 8f, -1f));

            All.Add(new PlusMap { Name = "PLUS Ice Rink", Blurb = "Slip and slide on the ice!", Theme = 4, Size = 12f }
                .Ground(0f, -9f, 34f, 3f)
                .Piece("Ice", -12.8f, -6.6f, 270f, 1f).Piece("Ice", -6.4f, -6.6f, 270f, 1f)
                .Piece("Ice", 0f, -6.6f, 270f, 1f).Piece("Ice", 6.4f, -6.6f, 270f, 1f).Piece("Ice", 12.8f, -6.6f, 270f, 1f)
                .Piece("Small Ice", -9f, 1f, 270f, 1f).Piece("Small Ice", 9f, 1f, 270f, 1f).Piece("Small Ice", 0f, 5f, 270f, 1f)
                .Spawn(-12f, -3f, 12f, -3f, -4f, -3f, 4f, -3f));

            All.Add(new PlusMap { Name = "PLUS Laser Factory", Blurb = "Treadmills move you, lasers zap you!", Theme = 3, Size = 13f }
                .Ground(0f, -10f, 40f, 3f)
                .Piece("Treadmill", -9.5f, -7.9f, 0f, 1f)
                .Piece("Small Treadmill", 10f, -7.9f, 0f, 1f)
                .Ground(-10f, 1f, 8f, 1.4f).Ground(10f, 1f, 8f, 1.4f)
                .Piece("Laser Platform", -15f, 11f, 0f, 1f)
                .Piece("Laser Platform", 0f, 11f, 0f, 1f)
                .Piece("Laser Platform", 15f, 11f, 0f, 1f)
                .Piece("CRATE", 0f, -7.5f, 0f, 1f)
                .Spawn(-16f, -5f, 16f, -5f, -10f, 4f, 10f, 4f));

            All.Add(new PlusMap { Name = "PLUS Desert Canyon", Blurb = "Fight on the cliffs and the wobbly bridge!", Theme = 2, Size = 15f }
                .Ground(-20f, -9f, 13f, 12f).Ground(20f, -9f, 13f, 12f).Ground(0f, -14f, 10f, 2f)
                .Piece("Hinge Step", -9f, -3.2f, 90f, 2f).Piece("Hinge Step", 0f, -3.2f, 90f, 2f).Piece("Hinge Step", 9f, -3.2f, 90f, 2f)
                .Piece("Hinge Step", -8f, 6f, 90f, 1.5f).Piece("Hinge Step", 8f, 6f, 90f, 1.5f)
                .Spawn(-20f, 0f, 20f, 0f, -16f, 0f, 16f, 0f));

            All.Add(new PlusMap { Name = "PLUS Seesaw Saloon", Blurb = "Rock the see-saws to tip everyone off!", Theme = 5, Size = 12f }
                .Ground(-15f, -8f, 9f, 4f).Ground(15f, -8f, 9f, 4f).Ground(0f, -10f, 8f, 2f)
                .Piece("Hinge Step", -6f, -4f, 90f, 2f).Piece("Hinge Step", 6f, -4f, 90f, 2f).Piece("Hinge Step", 0f, 3f, 90f, 2f)
                .Piece("Explosive Barrel", 0f, -8f, 90f, 1.2f)
                .Spawn(-17f, -4f, 17f, -4f, -13f, -4f, 13f, -4f));
        }

        /// <summary>Write the maps into the custom level folder unless the current version is already there.</summary>
        public static void Install()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                foreach (PlusMap m in All)
                {
                    string dir = PathOf(m);
                    string mark = Path.Combine(dir, "plus-version.txt");
                    // A map is skipped only when its marker matches Version and Level.bin exists;
                    // a missing or older marker, or a deleted save, makes it be written again.
                    if (File.Exists(mark) && File.ReadAllText(mark) == Version &&
                        File.Exists(Path.Combine(dir, "Level.bin"))) continue;
                    Directory.CreateDirectory(dir);

                    var lv = new CustomLevel();
                    lv.PlacedObjects = new List<SaveableLevelObject>(m.Pieces);
                    lv.PlacedWeapons = new List<SaveableWeaponObject>();
                    lv.MapSize = m.Size;
                    lv.Theme = m.Theme;
                    lv.Version = "";
                    // Exactly four spawn slots; a map with fewer than four Spawns entries throws
                    // here, and the catch below then ends the whole install, leaving later maps
                    // unwritten.
                    lv.SpawnPoints = new SerializableVector2[4];
                    for (int i = 0; i < 4; i++)
                    {
                        lv.SpawnPoints[i].X = m.Spawns[i].x;
                        lv.SpawnPoints[i].Y = m.Spawns[i].y;
                    }
                    // On a failed save the marker is not written, so the map is tried again on the
                    // next Install.
                    if (!EditorLoadSave.SerializeLevel(Path.Combine(dir, "Level.bin"), lv))
                    {
                        Debug.LogWarning("[Stick Fight PLUS] could not save map " + m.Name);
                        continue;
                    }
                    // a screenshot so the menu can show it
                    string shot = Path.Combine(dir, "ScreenShot.png");
                    // A screenshot already on disk is never redrawn, even when Version changes and
                    // Level.bin is rewritten.
                    if (!File.Exists(shot)) File.WriteAllBytes(shot, Thumbnail(m));
                    // Written last, so the marker only exists once the save and the preview both
                    // succeeded.
                    File.WriteAllText(mark, Version);
                    Debug.Log("[Stick Fight PLUS] installed map " + m.Name);
                }
            }
            catch (Exception ex)
            {
                // One exception stops the loop, so maps after the failing one wait for the next
                // Install.
                Debug.LogWarning("[Stick Fight PLUS] maps: " + ex.Message);
            }
        }

        /// <summary>Rough sketch of the map for the level list.</summary>
        private static byte[] Thumbnail(PlusMap m)
        {
            Color[] sky =
            {
                new Color(.45f, .42f, .5f), new Color(.2f, .5f, .25f), new Color(.85f, .65f, .35f),
                new Color(.4f, .4f, .45f), new Color(.7f, .85f, .95f), new Color(.6f, .35f, .2f),
                new Color(.25f, .1f, .35f), new Color(.6f, .15f, .05f)
            };
            int w = 320, h = 180;
            var tex = new Texture2D(w, h);
            // Theme picks the background colour; values outside 0 to 7 clamp to the nearest end,
            // so theme 9 uses the last colour.
            Color bg = sky[Mathf.Clamp(m.Theme, 0, 7)];
            Color ground = new Color(.12f, .1f, .14f);
            float ext = m.Size;
            // The image covers the map size vertically and stretches it by 16/9 sideways: for Size
            // 13 the view is 26 units tall and about 46.2 wide.
            float extX = m.Size * 16f / 9f;
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    px[y * w + x] = Color.Lerp(bg, Color.white, (float)y / h * 0.35f);
            foreach (SaveableLevelObject o in m.Pieces)
            {
                // Ground slabs are drawn at their scale; every other piece is a fixed 3 by 1.5
                // box.
                float tw = o.ObjectID == "GROUND" ? o.ScaleX : 3f;
                float th = o.ObjectID == "GROUND" ? o.ScaleY : 1.5f;
                // PositionY sets the column and PositionX the row: with Size 13, a slab at
                // PositionY 0 and ScaleX 12 spans (0 - 6 + 23.11) / 46.22 * 320 = 118 to 201
                // pixels; boxes past the edges are clipped below.
                int sx = (int)((o.PositionY - tw / 2 + extX) / (extX * 2) * w);
                int ex = (int)((o.PositionY + tw / 2 + extX) / (extX * 2) * w);
                int sy = (int)((o.PositionX - th / 2 + ext) / (ext * 2) * h);
                int ey = (int)((o.PositionX + th / 2 + ext) / (ext * 2) * h);
                for (int y = Mathf.Max(0, sy); y < Mathf.Min(h, ey); y++)
                    for (int x = Mathf.Max(0, sx); x < Mathf.Min(w, ex); x++)
                        px[y * w + x] = ground;
            }
            tex.SetPixels(px);
            tex.Apply();
            byte[] png = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
            return png;
        }

        /// <summary>Play one of ours - the folder holds the whole save, so the game's own loader does the rest.</summary>
        public static bool Play(PlusMap m)
        {
            // Refused with false when no GameManager exists or during an online match, so the
            // caller can tell nothing started.
            if (!GameManager.Instance || MatchmakingHandler.IsNetworkMatch) return false;
            byte[] path;
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms))
                {
                    // BinaryWriter stores the absolute folder path as a length prefix then UTF-8
                    // bytes; that byte array is the whole MapData handed to StartMatch with
                    // MapType 1.
                    w.Write(new DirectoryInfo(PathOf(m)).FullName);
                }
                path = ms.ToArray();
            }
            GameManager.Instance.StartMatch(new MapWrapper { MapType = 1, MapData = path }, true);
            return true;
        }
    }
}
