/*
 * Data for one skin: name and blurb, mode, main colour, and optional cape, stars and hat.
 */
using UnityEngine;

namespace StickFightPlus
{
    internal sealed class SkinDef
    {
        public string Name, Blurb;
        public int Mode;
        public Color Main;
        public bool Cape, Stars, RainbowHat;
        public string Hat = "";
        public Color HatColor = Color.white, CapeColor = Color.white;
    }
}
