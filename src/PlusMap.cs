/*
 * Describes an arena in code. Ground and Piece append level-editor objects to Pieces, and Spawn
 * sets four spawn points, each returning the map so calls can be chained.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StickFightPlus
{
    // A whole level, placed in game units and built in code as editor level objects.
    internal sealed class PlusMap
    {
        public string Name;
        public string Blurb;
        public int Theme;
        public float Size;
        /// <summary>
        /// Order matters, because a piece's index in this list feeds the ground's props seed.
        /// </summary>
        public readonly List<LevelEditor.SaveableLevelObject> Pieces = new List<LevelEditor.SaveableLevelObject>();
        public readonly Vector2[] Spawns = new Vector2[4];

        // pos given as game coordinates (x across, y up), the loader swaps to (y, x)
        public PlusMap Ground(float x, float y, float w, float h)
        {
            // Ground uses its width and height directly as the two scales, with no rotation.
            return Add("GROUND", x, y, 0f, w, h, true);
        }

        /// <summary>
        /// Piece scales both axes equally.
        /// </summary>
        public PlusMap Piece(string id, float x, float y, float rot = 0f, float scale = 1f)
        {
            return Add(id, x, y, rot, scale, scale, false);
        }

        PlusMap Add(string id, float x, float y, float rot, float w, float h, bool seed)
        {
            Pieces.Add(new LevelEditor.SaveableLevelObject
            {
                ObjectID = id,
                PositionX = y,
                PositionY = x,
                RotationX = rot,
                RotationY = 0f,
                ScaleX = w,
                ScaleY = h,
                HasMirrorObject = false,
                // Only the ground gets a props seed.
                PropsSeed = seed ? Mathf.Abs((Name + Pieces.Count.ToString()).GetHashCode()) % 2000000000 : int.MinValue,
                NetworkID = -1
            });
            return this;
        }

        public PlusMap Spawn(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
        {
            // Spawn points are stored as given, without the x/y swap that pieces get.
            Spawns[0] = new Vector2(x1, y1);
            Spawns[1] = new Vector2(x2, y2);
            Spawns[2] = new Vector2(x3, y3);
            Spawns[3] = new Vector2(x4, y4);
            return this;
        }
    }
}
