/*
 * Stand-in for HarmonyX's Harmony.UnpatchSelf, which the mod loader's Harmony has and Lib.Harmony
 * lacks: removes the patches of this Harmony instance's ID.
 */
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void UnpatchSelf(this Harmony harmony)
    {
        harmony.UnpatchAll(harmony.Id);
    }
}
