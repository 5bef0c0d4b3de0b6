/*
 * A pickup component stores a power number, renames its object and gives every renderer
 * gold-tinted copies of its materials. When a fighter with a PlusFighter picks up any weapon, the
 * prefix sets or clears that fighter's power: power 2 is kept without a weapon, which the postfix
 * removes after the game's pickup has run, while other powers swap the picked weapon index for one
 * prepared by PlusWeapons.
 */
using HarmonyLib;
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>
    /// Marks a weapon pickup as carrying a PLUS power, names it after the power and tints it gold.
    /// </summary>
    internal sealed class PlusPickup : MonoBehaviour
    {
        public int Power { get; private set; }

        public void Setup(int power)
        {
            Power = power;
            gameObject.name += " [PLUS " + PlusWeapons.Def(power).Name + "]";
            // a gold glow through the whole model
            Color glow = new Color(1f, 0.78f, 0.04f, 1f);
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                var mats = r.sharedMaterials;             // the model is shared - only this one glows
                var all = new Material[mats.Length];
                for (int i = 0; i < mats.Length; i++) all[i] = PlusDraw.Copy(mats[i], glow);
                r.materials = all;
            }
        }
    }

    /// <summary>Hands the PLUS power to the fighter who picks up a marked weapon;
    /// an ordinary pickup clears it.</summary>
    [HarmonyPatch(typeof(Fighting), "PickUpWeapon")]
    internal static class PlusPickupPatch
    {
        static void Prefix(Fighting __instance, ref int i, GameObject go, out bool __state)
        {
            __state = false;
            if (!__instance || !go) return;
            var pf = __instance.GetComponent<PlusFighter>();
            if (!pf) return;
            var pickup = go.GetComponent<PlusPickup>();
            if (!pickup) { pf.Power = PlusWeaponId.Off; pf.WeaponChild = -1; return; }   // an ordinary one cancels ours

            // Checked before the power is overwritten, so the announcement only plays when the
            // fighter's power actually changes.
            bool changed = pf.Power != pickup.Power;
            if (pickup.Power == PlusWeaponId.RocketFists)
            {
                pf.Power = PlusWeaponId.RocketFists;
                pf.WeaponChild = -1;
                __state = true;            // disarmed once the original has run
                if (changed && Plugin.Instance) Plugin.Instance.AnnouncePower(PlusWeaponId.RocketFists);
                return;
            }
            int child = PlusWeapons.PreparePickup(__instance.GetComponent<Controller>(), pickup.Power, i);
            // A negative result leaves i as it was, so the game picks up the weapon it chose, and
            // nothing is announced.
            if (child < 0) return;
            i = child;
            if (changed && Plugin.Instance) Plugin.Instance.AnnouncePower(pickup.Power);
        }

        static void Postfix(Fighting __instance, bool __state)
        {
            // Harmony passes __state from the prefix, so the disarm only happens after a power-2
            // pickup.
            if (__state && __instance) __instance.Dissarm();
        }
    }
}
