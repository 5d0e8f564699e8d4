/*
 * Runs after each EntranceTeleport.TeleportPlayer call so Plugin re-checks where the local player
 * is.
 */
using HarmonyLib;

namespace WeatherInteriorFix;

[HarmonyPatch(
    typeof(EntranceTeleport),
    "TeleportPlayer"
)]
internal static class EntranceTeleportPatch
{
    private static void Postfix()
    {
        Plugin.OnEntranceTeleportCompleted();
    }
}
