/*
 * After the game sets a new map size, jumps the camera's current size to it and zeroes its change
 * rate so no glide remains; sizes within 0.01 of 10 are left to the game.
 */
using HarmonyLib;

namespace StickFightPlus
{
    /// <summary>
    /// Snaps the camera straight to a new map size instead of letting it glide there,
    /// except for the default size of 10.
    /// </summary>
    [HarmonyPatch(typeof(AspectFix), "SetMapSize")]
    internal static class PlusCameraSnap
    {
        static void Postfix(AspectFix __instance, float aMapSize)
        {
            if (UnityEngine.Mathf.Abs(aMapSize - 10f) < 1e-2f) return;
            var t = Traverse.Create(__instance);
            t.Field("currentMapSize").SetValue(aMapSize);
            t.Field("mapSizeVelocity").SetValue(0f);
        }
    }
}
