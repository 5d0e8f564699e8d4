/*
 * Stand-in for the game's own classes that the plug-in uses: the network manager that knows the
 * local player, that player's inside flag, and an entrance that moves the player in or out.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameNetworkManager
{
    public static GameNetworkManager Instance;

    public PlayerController localPlayerController;
}

public class PlayerController
{
    public bool isInsideFactory;
}

public class EntranceTeleport : MonoBehaviour
{
    public bool leadsInside;

    // Not inlined, so Harmony's postfix runs on every call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TeleportPlayer()
    {
        PlayerController player = GameNetworkManager.Instance?.localPlayerController;

        if(player != null)
            player.isInsideFactory = leadsInside;
    }
}
