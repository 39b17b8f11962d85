using ManagedSteam;
using UnityEngine;

/// <summary>
/// Starts Steam, keeps the interface for everyone and runs Steam's callbacks each frame.
/// </summary>
public class Steamworks : MonoBehaviour
{
    private static Steam steamInterface;

    /// <summary> The Steam interface, or null if Steam could not be started. </summary>
    public static Steam SteamInterface
    {
        get { return steamInterface; }
    }

    private void Awake()
    {
        if (steamInterface != null)
        {
            return;
        }

        steamInterface = Steam.Initialize();
        if (steamInterface != null)
        {
            Debug.Log("Steam initialized, user " + steamInterface.User.GetSteamID());
        }
    }

    private void Update()
    {
        if (steamInterface != null)
        {
            steamInterface.RunCallbacks();
        }
    }

    private void OnApplicationQuit()
    {
        if (steamInterface != null)
        {
            steamInterface.Shutdown();
            steamInterface = null;
        }
    }
}
