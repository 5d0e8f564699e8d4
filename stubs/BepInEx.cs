/*
 * Stand-in for the BepInEx mod loader: the plug-in attribute, and a plug-in base class whose
 * Logger writes each message with its level to the console.
 */
using System;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(
        string guid,
        string name,
        string version
    )
    {
    }
}

public class ManualLogSource
{
    public void LogInfo(object data) => Console.WriteLine($"[Info] {data}");

    public void LogWarning(object data) => Console.WriteLine($"[Warning] {data}");
}

public class BaseUnityPlugin : MonoBehaviour
{
    protected ManualLogSource Logger { get; } = new();
}
