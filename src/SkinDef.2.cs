using UnityEngine;

namespace StickFightPlus {
// One skin: what to wear and how it is coloured.  Modes 2 and 3 make the
// cape's colour flicker.
internal sealed class SkinDef {
    public string Name;
    public string Blurb;
    public int Mode;
    public Color Main;
    public bool Cape;
    public bool Stars;
    public bool RainbowHat;
    // Hat is a shape (see PlusDraw.Piece) or "" for no hat.
    public string Hat = "";
    public Color HatColor = Color.white;
    public Color CapeColor = Color.white;
}
}
