// Stand-in for Steamworks.NET and its SteamManager (a sign-in service): the signed-in user is the
// system user, and SteamManager is initialised once it has woken in the scene.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    public static bool Initialized => instance != null;

    void Awake() => instance = this;
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() => System.Environment.UserName;
    }
}
