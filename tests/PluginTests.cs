/*
 * Runs each job through Plugin as its host joins it: Awake and OnDestroy called by name, the player
 * moved by EntranceTeleport.TeleportPlayer, effects switched by GameObject.SetActive, and the log
 * read from the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using WeatherInteriorFix;
using WeatherRegistry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeatherInteriorFix.Tests;

/// <summary>
/// Each xUnit test gets a new PluginTests, so the constructor resets the shared statics (console
/// output, network manager, weather registry) and Dispose unloads the plug-in afterwards; tests run
/// one at a time because they share these statics and Harmony's patches. A test fills the registry,
/// calls Awake, teleports with entrance or exit, calls SetActive and then checks activeSelf and the
/// captured log. The patch owner ID checked in IsPatched ties the assertions to this plug-in's
/// Harmony instance.
/// </summary>
public class PluginTests : IDisposable
{
    /// <summary>
    /// Holds every console line written during one test, the plug-in's log included.
    /// </summary>
    private readonly StringWriter log = new();
    private readonly Plugin plugin = new();
    private readonly EntranceTeleport entrance = new() { leadsInside = true };
    private readonly EntranceTeleport exit = new();

    public PluginTests()
    {
        // Console output is process-wide, which is one reason parallel test runs are disabled.
        Console.SetOut(log);
        GameNetworkManager.Instance = new GameNetworkManager
        {
            localPlayerController = new PlayerController()
        };
        // A fresh dictionary keeps weathers added by an earlier test out of this one.
        WeatherManager.WeathersDictionary = new Dictionary<string, Weather>();
    }

    public void Dispose()
    {
        // Runs after every test, including those that never called Awake or that already called
        // OnDestroy themselves.
        CallEngine(plugin, "OnDestroy");
    }

    private static void CallEngine(
        Plugin target,
        string methodName
    )
    {
        // Awake and OnDestroy are non-public, so they are found and invoked by reflection; a
        // misspelt name makes GetMethod return null and Invoke then throws.
        typeof(Plugin)
            .GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(target, null);
    }

    private GameObject AddWeather(
        string name,
        bool active = true
    )
    {
        GameObject effectObject = new(name);
        // Every test calls AddWeather before Awake, so this sets the starting state with no patch
        // in the way.
        effectObject.SetActive(active);
        WeatherManager.WeathersDictionary[name] = new Weather
        {
            Effect = new WeatherEffect { EffectObject = effectObject }
        };
        return effectObject;
    }

    private static bool IsPatched(Type type, string methodName)
    {
        // GetPatchInfo returns null for a method that was never patched.
        Patches patches = Harmony.GetPatchInfo(AccessTools.Method(type, methodName));
        return patches != null && patches.Owners.Contains("quanotix.weatherinteriorfix");
    }

    [Fact]
    public void LoadPatchesTeleportAndSetActive()
    {
        CallEngine(plugin, "Awake");

        Assert.True(IsPatched(typeof(EntranceTeleport), "TeleportPlayer"));
        Assert.True(IsPatched(typeof(GameObject), "SetActive"));
        Assert.Contains("Weather Interior Fix loaded.", log.ToString());
    }

    [Fact]
    public void EnterDeactivatesActiveEffectsTracksInactiveOnesAndSkipsMissingLinks()
    {
        GameObject rainy = AddWeather("Rainy");
        GameObject stormy = AddWeather("Stormy", false);
        // Three broken links (no effect, an effect without an object, a null weather) must be
        // skipped without counting.
        WeatherManager.WeathersDictionary["NoEffect"] = new Weather();
        WeatherManager.WeathersDictionary["NoObject"] = new Weather { Effect = new WeatherEffect() };
        WeatherManager.WeathersDictionary["Null"] = null;
        CallEngine(plugin, "Awake");

        entrance.TeleportPlayer();
        // Stormy was inactive on entry, so it is tracked but not deactivated, and this switch-on
        // is still blocked: 2 tracked, 1 deactivated.
        stormy.SetActive(true);

        Assert.False(rainy.activeSelf);
        Assert.False(stormy.activeSelf);
        Assert.Contains($"Deactivated: Rainy (ID: {rainy.GetInstanceID()})", log.ToString());
        Assert.DoesNotContain("Deactivated: Stormy", log.ToString());
        Assert.Contains("Tracking 2 EffectObjects; deactivated 1.", log.ToString());
    }

    [Fact]
    public void InsideOnlyTrackedEffectsAreBlockedFromSwitchingOn()
    {
        GameObject rainy = AddWeather("Rainy");
        GameObject other = new("Other");
        CallEngine(plugin, "Awake");
        entrance.TeleportPlayer();

        rainy.SetActive(true);
        // Other is not in the registry, so both switching it off and switching it back on go
        // through.
        other.SetActive(false);
        Assert.False(other.activeSelf);
        other.SetActive(true);

        Assert.False(rainy.activeSelf);
        Assert.True(other.activeSelf);
    }

    [Fact]
    public void LeaveLiftsTheBlockWithoutSwitchingEffectsOn()
    {
        GameObject rainy = AddWeather("Rainy");
        CallEngine(plugin, "Awake");
        entrance.TeleportPlayer();

        exit.TeleportPlayer();

        Assert.Contains("Exited facility. Normal weather activation restored.", log.ToString());
        // Leaving only lifts the block; objects switched off on entry stay off until something
        // switches them on.
        Assert.False(rainy.activeSelf);
        rainy.SetActive(true);
        Assert.True(rainy.activeSelf);
    }

    [Fact]
    public void TheSamePlaceTwiceActsOnceAndTheFirstTeleportActsOutside()
    {
        CallEngine(plugin, "Awake");

        // The player starts outside, yet the first exit still logs, since there is no earlier
        // place to compare against.
        exit.TeleportPlayer();
        Assert.Contains("Exited facility.", log.ToString());
        exit.TeleportPlayer();
        entrance.TeleportPlayer();
        entrance.TeleportPlayer();

        string text = log.ToString();
        // Splitting on the message and dropping the first piece leaves one piece per occurrence.
        Assert.Single(text.Split("Exited facility.")[1..]);
        Assert.Single(text.Split("Entered facility.")[1..]);
    }

    [Fact]
    public void TeleportDoesNothingBeforeAwakeOrWithoutNetworkManagerOrPlayer()
    {
        GameObject rainy = AddWeather("Rainy");
        GameNetworkManager.Instance.localPlayerController.isInsideFactory = true;
        // Calls the postfix handler directly before Awake, with the player already inside, to show
        // it does nothing yet.
        typeof(Plugin)
            .GetMethod("OnEntranceTeleportCompleted", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, null);
        CallEngine(plugin, "Awake");

        GameNetworkManager.Instance.localPlayerController = null;
        entrance.TeleportPlayer();
        GameNetworkManager.Instance = null;
        entrance.TeleportPlayer();

        Assert.True(rainy.activeSelf);
        Assert.DoesNotContain("facility", log.ToString());
    }

    [Fact]
    public void MissingWeathersDictionaryWarnsAndTracksNothing()
    {
        // A missing registry gives a warning and an empty tracking set instead of an exception.
        WeatherManager.WeathersDictionary = null;
        CallEngine(plugin, "Awake");

        entrance.TeleportPlayer();

        Assert.Contains("Could not read WeatherManager.WeathersDictionary.", log.ToString());
        Assert.Contains("Tracking 0 EffectObjects; deactivated 0.", log.ToString());
    }

    [Fact]
    public void UnloadRemovesThePatchesAndANewInstanceStartsOutsideWithNothingBlocked()
    {
        GameObject rainy = AddWeather("Rainy");
        CallEngine(plugin, "Awake");
        entrance.TeleportPlayer();

        CallEngine(plugin, "OnDestroy");

        Assert.False(IsPatched(typeof(GameObject), "SetActive"));
        Assert.False(IsPatched(typeof(EntranceTeleport), "TeleportPlayer"));
        // A new instance after unloading starts with nothing blocked, then blocks again once the
        // player enters, giving two entry messages in the log.
        Plugin next = new();
        CallEngine(next, "Awake");
        rainy.SetActive(true);
        Assert.True(rainy.activeSelf);
        entrance.TeleportPlayer();
        CallEngine(next, "OnDestroy");
        Assert.Equal(2, log.ToString().Split("Entered facility.").Length - 1);
        Assert.False(rainy.activeSelf);
    }
}
