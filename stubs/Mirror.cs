// Stand-in for Mirror, in host mode in one process: the host's player and other machines' players
// (joined by the host side, AddRemotePlayer / RemovePlayer) live here; [Command] and [ClientRpc]
// methods run as plain calls, and [SyncVar] hooks are called after the frame in which the field
// changed, with the old and new value, as a client sees it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    public static class NetworkServer
    {
        public static bool active;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        Dictionary<FieldInfo, object> synced;

        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isServer => NetworkServer.active;
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        static IEnumerable<FieldInfo> HookedFields(Type type)
        {
            for (; type != typeof(NetworkBehaviour); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<SyncVarAttribute>()?.hook != null) yield return f;
        }

        internal void Snapshot() => synced = HookedFields(GetType()).ToDictionary(f => f, f => f.GetValue(this));

        /// <summary>Calls each hook whose field changed since the last look.</summary>
        internal void Sync()
        {
            if (synced == null) { Snapshot(); return; }
            foreach (FieldInfo f in synced.Keys.ToArray())
            {
                object old = synced[f], now = f.GetValue(this);
                if (Equals(old, now)) continue;
                synced[f] = now;
                MethodInfo hook = f.DeclaringType.GetMethod(f.GetCustomAttribute<SyncVarAttribute>().hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                try { hook.Invoke(this, new[] { old, now }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        static NetworkBehaviour()
        {
            Engine.AfterFrame += () => { foreach (NetworkBehaviour b in FindObjectsOfType<NetworkBehaviour>()) b.Sync(); };
        }
    }

    public class NetworkTransformReliable : NetworkBehaviour
    {
        public bool syncPosition = true, syncRotation = true, syncScale;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        public bool isNetworkActive => NetworkServer.active;
        int connections;

        void Awake() => singleton = this;

        static NetworkManager() { Engine.Resetting += () => NetworkServer.active = false; }

        public void StartHost()
        {
            NetworkServer.active = true;
            Spawn(playerPrefab.transform.position, true);
        }

        /// <summary>Host side: another machine's client joins and its player spawns there.</summary>
        public GameObject AddRemotePlayer(Vector3 position) => Spawn(position, false);

        /// <summary>Host side: that client leaves and its player goes.</summary>
        public void RemovePlayer(GameObject player)
        {
            foreach (NetworkBehaviour b in player.transform.GetComponentsInChildren<NetworkBehaviour>()) b.OnStopClient();
            Destroy(player);
        }

        GameObject Spawn(Vector3 position, bool local)
        {
            GameObject player = Instantiate(playerPrefab, position, playerPrefab.transform.rotation);
            player.name = playerPrefab.name + connections++;
            player.GetComponent<NetworkIdentity>().isLocalPlayer = local;
            foreach (NetworkBehaviour b in player.transform.GetComponentsInChildren<NetworkBehaviour>())
            {
                b.Snapshot();
                b.OnStartClient();
            }
            Debug.Log("spawned " + player.name + " at " + position);
            return player;
        }
    }
}
