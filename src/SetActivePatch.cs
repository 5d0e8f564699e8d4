/*
 * Prefix on every GameObject.SetActive call; returning false skips the original, so tracked
 * weather effect objects stay inactive while the player is inside.
 */
using HarmonyLib;
using UnityEngine;

namespace WeatherInteriorFix;

[HarmonyPatch(
    typeof(GameObject),
    nameof(GameObject.SetActive)
)]
internal static class SetActivePatch
{
    private static bool Prefix(
        GameObject __instance,
        bool value
    )
    {
        // Allow deactivation and all unrelated requests.
        if(!value)
            return true;

        // Only suppress activation requests for
        // tracked WeatherManager EffectObjects.
        return !Plugin.ShouldBlockActivation(
            __instance
        );
    }
}
