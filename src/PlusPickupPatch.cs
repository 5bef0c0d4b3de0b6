using HarmonyLib;
using UnityEngine;

// Hands our power to a fighter who picks up one of our pickups, and clears it
// when anything else is picked up.
namespace StickFightPlus {
[HarmonyPatch(typeof(Fighting), "PickUpWeapon")]
internal static class PlusPickupPatch {
    private static void Prefix(Fighting __instance, ref int i, GameObject go, out bool __state) {
        __state = false;
        if (!__instance || !go) return;
        PlusFighter pf = __instance.GetComponent<PlusFighter>();
        if (!pf) return;

        PlusPickup pup = go.GetComponent<PlusPickup>();
        if (!pup) { pf.Power = PlusWeaponId.Off; pf.WeaponChild = -1; return; }
        bool change = pf.Power != pup.Power;
        if (pup.Power == PlusWeaponId.RocketFists) {
            // Bare hands: the picked-up weapon is dropped again afterwards.
            pf.Power = PlusWeaponId.RocketFists; pf.WeaponChild = -1; __state = true;
            if (change && Plugin.Instance) Plugin.Instance.AnnouncePower(PlusWeaponId.RocketFists);
            return;
        }
        int pi = PlusWeapons.PreparePickup(__instance.GetComponent<Controller>(), pup.Power);
        if (pi < 0) return;                      // nothing to give, let it go
        i = pi;
        if (change && Plugin.Instance) Plugin.Instance.AnnouncePower(pup.Power);
    }

    private static void Postfix(Fighting __instance, bool __state) {
        if (__state && __instance) __instance.Dissarm();
    }
}
}
