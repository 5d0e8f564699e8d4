/*
 * Plays the plug-in's host: loads Plugin as the mod loader and engine do, fills WeatherRegistry
 * with one weather per argument (NAME is active, NAME:off starts inactive), then teleports the
 * local player in and out and switches the effect objects on between the steps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WeatherInteriorFix;
using WeatherRegistry;

Plugin plugin = new();
List<GameObject> effectObjects = new();

void CallEngine(string methodName)
{
    typeof(Plugin)
        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(plugin, null);
}

void Step(string heading)
{
    Console.WriteLine($"== {heading}");
}

void SwitchAllOn()
{
    Step("Switch every effect object on");

    foreach(GameObject effectObject in effectObjects)
    {
        effectObject.SetActive(true);
        Console.WriteLine($"{effectObject.name}: {effectObject.activeSelf}");
    }
}

Step("Load the plug-in");
CallEngine("Awake");

if(args.Length > 0)
{
    WeatherManager.WeathersDictionary = new();

    foreach(string arg in args)
    {
        string[] parts = arg.Split(':');
        GameObject effectObject = new(parts[0]);
        effectObject.SetActive(parts.Length == 1 || parts[1] != "off");
        effectObjects.Add(effectObject);
        WeatherManager.WeathersDictionary[parts[0]] = new Weather
        {
            Effect = new WeatherEffect { EffectObject = effectObject }
        };
    }
}

GameNetworkManager.Instance = new GameNetworkManager
{
    localPlayerController = new PlayerController()
};
EntranceTeleport entrance = new() { leadsInside = true };
EntranceTeleport exit = new();

Step("Teleport in");
entrance.TeleportPlayer();
SwitchAllOn();
Step("Teleport in once more");
entrance.TeleportPlayer();
Step("Teleport out");
exit.TeleportPlayer();
SwitchAllOn();
Step("Teleport in again");
entrance.TeleportPlayer();
Step("Unload the plug-in");
CallEngine("OnDestroy");
SwitchAllOn();
