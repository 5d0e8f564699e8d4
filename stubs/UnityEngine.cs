/*
 * Stand-in for the Unity engine: a MonoBehaviour base and a GameObject with a name, an active flag
 * and a distinct instance ID. No scene, rendering or lifecycle calls.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine;

public class MonoBehaviour
{
}

public class GameObject
{
    private static int lastInstanceID;
    private readonly int instanceID = Interlocked.Increment(ref lastInstanceID);

    public GameObject(string name)
    {
        this.name = name;
    }

    public string name;

    public bool activeSelf { get; private set; } = true;

    // Not inlined, so Harmony's prefix runs on every call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActive(bool value)
    {
        activeSelf = value;
    }

    public int GetInstanceID() => instanceID;
}
