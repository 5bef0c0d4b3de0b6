// Skins: body colours (lines, sprite and flashers), hats, stars and capes, and the way back to the game's own look.
using System.Linq;
using StickFightPlus;
using UnityEngine;
using Xunit;

namespace Tests;

public class SkinTests
{
    /// <summary>
    /// This counts objects whose own active flag is set and whose name begins with the prefix. The
    /// search includes inactive objects, so one under an inactive parent still counts.
    /// </summary>
    static int Live(string name) => Object.FindObjectsOfType<Transform>(true).Count(t => t.name.StartsWith(name) && t.gameObject.activeSelf);

    [Fact]
    public void EverySkinPaintsTheBodyAndDressesItUntilNormalPutsItBack()
    {
        var host = Session.Start();
        host.JoinKeyboard();
        host.Wait(30);
        // The game's own materials, material, head colour and fist flash are kept here to compare
        // once skin 0 is back.
        var limbs = host.Player(0).GetComponentsInChildren<LineRenderer>();
        var own = limbs.Select(l => l.sharedMaterial).ToArray();
        var info = host.Get<CharacterInformation>(0);
        var ownMat = info.myMaterial;
        var head = host.Player(0).GetComponentInChildren<Head>().transform;
        var sprite = head.GetComponent<SpriteRenderer>();
        var ownColour = sprite.color;
        var fist = host.Player(0).GetComponentInChildren<RightHand>().GetComponent<SetColorWhenDamaged>();

        host.Row(1);
        // For each skin, the limbs share the skin's material, and the sprite colour follows it.
        // The fist flash starts from it, exactly one hat sits at or above the head, and three
        // stars and one cape appear only if the skin has them.
        for (var skin = 1; skin < PlusSkins.All.Length; skin++)
        {
            host.Key(KeyCode.RightArrow);
            var s = PlusSkins.All[skin];
            Assert.Equal(skin, host.Get<PlusFighter>(0).Skin);
            Assert.All(limbs, l => Assert.Same(info.myMaterial, l.sharedMaterial));
            // Only skins with Mode 0 are checked for their fixed Main colour.
            if (s.Mode == 0) Assert.Equal(s.Main, info.myMaterial.color);
            Assert.Equal(info.myMaterial.color, sprite.color);
            Assert.Same(info.myMaterial, fist.startMat);
            var hat = Object.FindObjectsOfType<MeshFilter>().Where(f => f.name == "PlusDeco_" + s.Hat).ToList();
            Assert.Single(hat);
            Assert.True(hat[0].transform.position.y >= head.position.y);
            Assert.Equal(s.Stars ? 3 : 0, Live("PlusDeco_star"));
            Assert.Equal(s.Cape ? 1 : 0, Live("PlusCape"));
        }
        // After every skin has been stepped through, the fighter ends on Nova.
        Assert.Equal("Nova", PlusSkins.Get(host.Get<PlusFighter>(0).Skin).Name);

        var before = info.myMaterial.color;
        host.Wait(30);
        // Over 30 frames this last skin's colour changes on its own.
        Assert.NotEqual(before, info.myMaterial.color);

        host.Hurt(0, 10f);   // the game's hit flash keeps the sprite for 0.12 s
        Assert.Equal(Color.white, sprite.color);
        host.Wait(8);
        // After 8 frames the sprite has taken back the skin's colour.
        Assert.Equal(info.myMaterial.color, sprite.color);

        // A lethal hit removes every decoration and disables the cape.
        host.Hurt(0, 999f);
        host.Wait(2);
        Assert.Equal(0, Live("PlusDeco_"));
        Assert.DoesNotContain(Object.FindObjectsOfType<LineRenderer>(), l => l.name == "PlusCape" && l.enabled);

        // One more Right wraps from the last skin to skin 0.
        host.Key(KeyCode.RightArrow);
        Assert.Equal(0, host.Get<PlusFighter>(0).Skin);
        host.Wait(40);
        Assert.Equal(own, limbs.Select(l => l.sharedMaterial).ToArray());
        Assert.Same(ownMat, info.myMaterial);
        // The sprite colour, the head flash's start colour and the fist flash's material all
        // return to what the game first used.
        Assert.Equal((ownColour, ownColour, ownMat), (sprite.color, head.GetComponent<SetColorWhenDamaged>().startColor, fist.startMat));
    }
}
