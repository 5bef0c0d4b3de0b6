using UnityEngine;

namespace StickFightPlus
{
    // One weapon, as a definition: a name, what it's made from, and what it
    // says to the player.
    internal sealed class PlusWeaponDef
    {
        public string Name;
        public string Blurb;
        public int Power;
        public string[] Bases;
        public bool Melee;
    }
}
