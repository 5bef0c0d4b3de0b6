/*
 * Lets local joins past the fourth player go through a replacement join routine that picks the
 * lowest free id, adds a copied material for the new colour and revives the player. Once a
 * player's collision is switched on, its body parts move from the game's layer to one chosen by
 * id, with the extra layers' collision rules copied from layer 8 on first use. At spawn time,
 * players past the fourth list index take one of the map's spawn points, shifted sideways. Every
 * patch leaves online matches to the game.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>
    /// Lets more than four local players join. Players past the fourth get their own colour,
    /// their own physics layer and a spawn place next to the map's spawn points.
    /// </summary>
    internal static class PlusMorePlayers
    {
        public static int Max = 8;
        /// <summary>
        /// Ids 0 to 3 map to layers 8 to 11 and ids 4 to 7 to 13 to 16, leaving 12 out; id 5 gives
        /// 13 + 1 = 14.
        /// </summary>
        public static int LayerFor(int id) { return id < 4 ? 8 + id : 13 + (id - 4); }

        // layers 13-16 act like the game's player layers: they skip only themselves among the
        // player layers and copy layer 8 against everything else
        public static void SetupLayers()
        {
            // Runs once per session; Physics.IgnoreLayerCollision sets both directions, so each
            // pass also fixes how other layers treat 13 to 16.
            if (matrixDone) return;
            matrixDone = true;
            for (int mine = 13; mine <= 16; mine++)
            {
                for (int other = 0; other < 32; other++)
                {
                    bool playerLayer = other == 8 || other == 9 || other == 10 || other == 11
                                || other == 13 || other == 14 || other == 15 || other == 16;
                    Physics.IgnoreLayerCollision(mine, other, playerLayer && other == mine
                                                 || (!playerLayer && Physics.GetIgnoreLayerCollision(8, other)));
                }
            }
        }
        private static bool matrixDone;

        private static readonly Color[] Extra =
        {
            new Color(1f, 1f, 1f),         // P5 white
            new Color(0.12f, 0.12f, 0.14f),// P6 black
            new Color(1f, 0.5f, 0.05f),    // P7 orange
            new Color(0.6f, 0.25f, 0.95f), // P8 purple
            new Color(1f, 0.4f, 0.75f),    // bonus pink
            new Color(0.1f, 0.85f, 0.85f), // bonus teal
            new Color(0.55f, 0.35f, 0.15f),// bonus brown
            new Color(0.6f, 1f, 0.2f)      // bonus lime
        };

        /// <summary>The game only keeps four player materials; add one for each extra player.</summary>
        static void EnsureColours(ControllerHandler h)
        {
            if (h.colors == null || h.colors.Length == 0 || h.colors.Length >= Max) return;
            var list = new List<Material>(h.colors);
            for (int i = list.Count; i < Max; i++)
            {
                // one material per player
                var m = new Material(h.colors[0]);
                m.name = "PlusPlayer" + (i + 1);
                // Player 5 (i = 4) takes Extra[0], white, and player 8 takes Extra[3], purple; if
                // the game held fewer than four materials, the gap uses the bonus colours, e.g. i
                // = 2 gives Extra[6].
                m.color = Extra[(i - 4 + Extra.Length) % Extra.Length];
                list.Add(m);
            }
            h.colors = list.ToArray();
        }

        [HarmonyPatch(typeof(ControllerHandler), "CreatePlayer")]
        internal static class JoinPatch
        {
            static bool Prefix(ControllerHandler __instance, InControl.InputDevice inputDevice,
                               bool keyBoard, ref Controller __result)
            {
                List<Controller> players = __instance.players;
                // Returning true lets the game's own join run for the first four players and for
                // online matches; at Max the join is refused with a null result.
                if (players.Count < 4 || MatchmakingHandler.IsNetworkMatch) return true;
                __result = null;
                if (players.Count >= Max) return false;
                EnsureColours(__instance);

                GameObject go = UnityEngine.Object.Instantiate(__instance.playerPrefab, Vector3.up * 8f, Quaternion.identity);
                var c = go.GetComponent<Controller>();
                c.AssignNewDevice(inputDevice, keyBoard);
                // the first free player id
                int next = 0;
                bool clash = true;
                // Repeats full passes until none clashes: with ids 0, 1, 3, 4 the first pass lifts
                // next to 2 and the second finds no match, so the new player is 2.
                while (clash)
                {
                    clash = false;
                    foreach (Controller p in players)
                        if (p && p.playerID == next) { next++; clash = true; }
                }
                c.playerID = next;
                c.SetCollision(true);
                // Clamped to the last material in case the id is above the colours available.
                Material m = __instance.colors[Mathf.Min(next, __instance.colors.Length - 1)];
                foreach (LineRenderer ln in go.GetComponentsInChildren<LineRenderer>())
                    ln.sharedMaterial = m;
                foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>())
                    if (sr.transform.tag != "DontChangeColor") sr.color = m.color;
                c.GetComponent<CharacterInformation>().myMaterial = m;
                players.Add(c);
                var gm = __instance.GetComponent<GameManager>();
                if (gm) gm.RevivePlayer(c, true);
                __result = c;
                return false;
            }
        }

        // move the player's parts onto the layer for its id
        [HarmonyPatch(typeof(Controller), "SetCollision")]
        internal static class LayerPatch
        {
            static void Postfix(Controller __instance, bool enabled)
            {
                int id = __instance.playerID;
                if (!enabled || id < 0 || id >= Max || __instance.inactive || MatchmakingHandler.IsNetworkMatch) return;
                // the first four humans are already on the game's own layers; bots start on layer 12
                if (!__instance.isAI && id < 4) return;
                // Example: human id 4 moves from layer 12 to 13, an AI with id 2 moves from 12 to
                // 10, and a human with id 1 never gets here.
                int from = __instance.isAI ? 12 : 8 + id;
                int to = LayerFor(id);
                if (from == to) return;
                SetupLayers();
                foreach (Transform t in __instance.GetComponentsInChildren<Transform>(true))
                    if (t.gameObject.layer == from) t.gameObject.layer = to;
            }
        }

        // players past the fourth share the map's spawn points, moved off to one side
        [HarmonyPatch(typeof(GameManager), "MovePlayer")]
        internal static class SpawnPatch
        {
            static void Prefix(GameManager __instance, Rigidbody player, ref Vector3 targetPosition)
            {
                if (!player || MatchmakingHandler.IsNetworkMatch) return;
                Controller c = player.transform.root.GetComponent<Controller>();
                ControllerHandler h = ControllerHandler.Instance;
                if (!c || !h) return;
                // The position in the players list decides, not playerID, so the first four
                // entries keep the game's own spawns.
                int i = h.players.IndexOf(c);
                MapInfo map = __instance.currentMapInfo;
                if (i < 4 || map == null || map.spawnPoints == null || map.spawnPoints.Length == 0) return;
                int n = map.spawnPoints.Length;
                Transform t = map.spawnPoints[i % n];
                if (!t) return;
                // the side switches on each pass round the spawn points
                float side = (i / n) % 2 == 1 ? 1.6f : -1.6f;
                targetPosition = t.localPosition + new Vector3(0f, 1f, side);
            }
        }
    }
}
