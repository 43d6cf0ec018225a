using UnityEngine;
using Mirror;

/// <summary>
/// Hosts the Mirror game for this machine once Steam is up; mainMenu turns the player camera on
/// when joined is set.
/// </summary>
public class steamlobby : MonoBehaviour
{
    public bool joined;

    public void HostLobby()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Steam is not initialized.");
            return;
        }
        NetworkManager.singleton.StartHost();
        joined = true;
    }
}
