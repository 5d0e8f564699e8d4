/*
 * Checks after each entrance teleport whether the local player is inside the factory, and on a
 * change either deactivates the effect objects read by reflection from
 * WeatherRegistry.WeatherManager.WeathersDictionary or lifts the block. The instance IDs gathered
 * on entry feed ShouldBlockActivation, which the SetActive prefix consults, so blocking holds only
 * while insideFacility is set and the ID set is filled. OnDestroy resets all static state and
 * removes the patches.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace WeatherInteriorFix;

[BepInPlugin("quanotix.weatherinteriorfix", "Weather Interior Fix", "1.1.0")]
public class Plugin : BaseUnityPlugin
{
    private Harmony harmony;
    private static Plugin Instance;
    /// <summary>
    /// Instance IDs of the effect objects found on the last entry; entry clears and refills it,
    /// exit only clears it.
    /// </summary>
    private static readonly HashSet<int> EffectObjectIDs = new();
    private static bool insideFacility;
    /// <summary>
    /// Stays false until the first teleport is handled, so that first result always acts, even when
    /// it is outside.
    /// </summary>
    private static bool hasKnownState;
    private static bool lastKnownInside;

    private void Awake()
    {
        Instance = this;
        harmony = new Harmony("quanotix.weatherinteriorfix");
        // Applies the teleport postfix and the SetActive prefix from this assembly.
        harmony.PatchAll();
        Logger.LogInfo("Weather Interior Fix loaded.");
    }

    internal static void OnEntranceTeleportCompleted()
    {
        // Instance is null before Awake and after OnDestroy, and EnterFacility and ExitFacility
        // are instance methods that need it.
        if(Instance == null)
            return;

        GameNetworkManager networkManager =
            GameNetworkManager.Instance;

        if(networkManager == null ||
            networkManager.localPlayerController == null)
            return;

        bool isInside =
            networkManager.localPlayerController.isInsideFactory;

        // Avoid repeatedly forcing the same state.
        if(hasKnownState && isInside == lastKnownInside)
            return;

        // Recorded before acting, so two teleports that both report inside deactivate effects only
        // once.
        hasKnownState = true;
        lastKnownInside = isInside;

        if(isInside)
            Instance.EnterFacility();
        else
            Instance.ExitFacility();
    }

    private void EnterFacility()
    {
        insideFacility = true;
        Logger.LogInfo(
            "Entered facility. Suppressing weather effects."
        );

        // Cleared before refilling, so only objects found on this entry are tracked.
        EffectObjectIDs.Clear();
        int deactivatedCount = 0;

        foreach(GameObject effectObject in
            GetWeatherEffectObjects())
        {
            if(effectObject == null)
                continue;

            // Tracked even when already inactive, so a later SetActive(true) on it is still
            // blocked.
            EffectObjectIDs.Add(
                effectObject.GetInstanceID()
            );

            if(effectObject.activeSelf)
            {
                // The prefix lets every false value through, so this call is never blocked.
                effectObject.SetActive(false);
                deactivatedCount++;

                Logger.LogInfo(
                    "Deactivated: " +
                    effectObject.name +
                    " (ID: " +
                    $"{effectObject.GetInstanceID()})"
                );
            }
        }

        Logger.LogInfo(
            "Interior suppression active. " +
            $"Tracking {EffectObjectIDs.Count} " +
            "EffectObjects; " +
            $"deactivated {deactivatedCount}."
        );
    }

    private void ExitFacility()
    {
        insideFacility = false;
        Logger.LogInfo(
            "Exited facility. Normal weather activation restored."
        );

        // With insideFacility false and no IDs, ShouldBlockActivation returns false for every
        // object, so effects can be switched on again, though this method does not reactivate them
        // itself.
        EffectObjectIDs.Clear();
    }

    internal static bool ShouldBlockActivation(
        GameObject obj
    )
    {
        // All three must hold; a null obj gives false and the call goes through.
        return insideFacility &&
            obj != null &&
            EffectObjectIDs.Contains(
                obj.GetInstanceID()
            );
    }

    /// <summary>
    /// Lazy iterator: the lookups run only as EnterFacility's foreach pulls values, and each
    /// warning path yields nothing, so entry then tracks zero objects.
    /// </summary>
    private IEnumerable<GameObject>
        GetWeatherEffectObjects()
    {
        Type managerType =
            AccessTools.TypeByName(
                "WeatherRegistry.WeatherManager"
            );

        if(managerType == null)
        {
            Logger.LogWarning(
                "Could not find " +
                "WeatherRegistry.WeatherManager."
            );
            yield break;
        }

        PropertyInfo dictionaryProperty =
            AccessTools.Property(
                managerType,
                "WeathersDictionary"
            );

        // GetValue(null) reads it as a static property; a missing property or a value that is not
        // an IDictionary both give null.
        IDictionary dictionary =
            dictionaryProperty?.GetValue(null)
            as IDictionary;

        if(dictionary == null)
        {
            Logger.LogWarning(
                "Could not read " +
                "WeatherManager.WeathersDictionary."
            );
            yield break;
        }

        // Each weather is followed through Effect, then EffectObject; a null link or a value that
        // is not a GameObject skips that weather.
        foreach(object weather in
            dictionary.Values)
        {
            if(weather == null)
                continue;

            object effect =
                GetMember(
                    weather,
                    "Effect"
                );

            if(effect == null)
                continue;

            GameObject effectObject =
                GetMember(
                    effect,
                    "EffectObject"
                ) as GameObject;

            if(effectObject != null)
                yield return effectObject;
        }
    }

    /// <summary>
    /// Tries a field first, then a property of the same name, so either form works; returns null
    /// when neither exists.
    /// </summary>
    private static object GetMember(
        object instance,
        string name
    )
    {
        if(instance == null)
            return null;

        Type type = instance.GetType();

        FieldInfo field =
            AccessTools.Field(type, name);

        if(field != null)
            return field.GetValue(instance);

        PropertyInfo property =
            AccessTools.Property(type, name);

        if(property != null)
            return property.GetValue(instance);

        return null;
    }

    private void OnDestroy()
    {
        // Static state outlives this instance, so it is reset to keep a new instance from starting
        // inside or with blocked IDs.
        insideFacility = false;
        hasKnownState = false;
        lastKnownInside = false;
        EffectObjectIDs.Clear();

        if(Instance == this)
            Instance = null;

        // The null-conditional covers the case where Awake never created harmony.
        harmony?.UnpatchSelf();
    }
}
