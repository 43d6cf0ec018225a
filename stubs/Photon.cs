// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime) with its game server in this process:
// requests are answered on the next frame through the enabled MonoBehaviourPunCallbacks. Rooms that
// other players opened are added by the host side (OpenRoom), prefabs are registered by name
// (prefabs), and each frame the owner's IPunObservable components write their state to a stream.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Realtime;

namespace Photon.Realtime
{
    public enum DisconnectCause { None, DisconnectByClientLogic, DisconnectByServerLogic }

    public class Player
    {
        public bool IsLocal;
    }

    public class Room
    {
        public string Name;
    }

    public class AppSettings
    {
        public string FixedRegion;
    }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }
}

namespace Photon.Pun
{
    public struct PhotonMessageInfo { }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        readonly List<object> data = new List<object>();
        int read;
        public PhotonStream(bool write, object[] incomingData = null)
        {
            IsWriting = write;
            if (incomingData != null) data.AddRange(incomingData);
        }
        public bool IsWriting { get; }
        public void SendNext(object obj) => data.Add(obj);
        public object ReceiveNext() => data[read++];
        public object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public bool IsMine;
        /// <summary>What the owner's components wrote in the last frame.</summary>
        public PhotonStream lastWritten;
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponentInParent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
    }

    public static class PhotonNetwork
    {
        public const short GameIdAlreadyExists = 32766, GameDoesNotExist = 32758, NoRoomToJoin = 32751;
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static bool IsConnected { get; private set; }
        public static bool IsConnectedAndReady => IsConnected && pending.Count == 0;
        public static bool IsMasterClient { get; private set; }
        public static Room CurrentRoom { get; private set; }

        /// <summary>Host side: prefabs by name, as Photon finds them in Resources.</summary>
        public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        /// <summary>Rooms open on the server.</summary>
        static readonly HashSet<string> rooms = new HashSet<string>();
        static readonly List<Action> pending = new List<Action>();
        static int views;

        static PhotonNetwork()
        {
            Engine.BeforeFrame += Answer;
            Engine.AfterFrame += Serialize;
            Engine.Resetting += () =>
            {
                IsConnected = IsMasterClient = false;
                CurrentRoom = null;
                rooms.Clear(); pending.Clear(); prefabs.Clear();
                PhotonServerSettings = new ServerSettings();
            };
        }

        /// <summary>Host side: another player has opened this room.</summary>
        public static void OpenRoom(string name) => rooms.Add(name);

        static void Answer()
        {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action a in now) a();
        }

        static void Later(Action<MonoBehaviourPunCallbacks> callback, Action onServer = null) => pending.Add(() =>
        {
            onServer?.Invoke();
            foreach (MonoBehaviourPunCallbacks c in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>().Where(c => c.enabled))
                callback(c);
        });

        static bool Ready(string operation)
        {
            if (IsConnected) return true;
            Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations.");
            return false;
        }

        public static bool ConnectUsingSettings()
        {
            Later(c => c.OnConnectedToMaster(), () => IsConnected = true);
            return true;
        }

        public static bool JoinLobby()
        {
            if (!Ready("JoinLobby")) return false;
            Later(c => c.OnJoinedLobby());
            return true;
        }

        public static bool CreateRoom(string roomName)
        {
            if (!Ready("CreateRoom")) return false;
            if (rooms.Contains(roomName))
                Later(c => c.OnCreateRoomFailed(GameIdAlreadyExists, "A game with the specified id already exist."));
            else
                Enter(roomName, true);
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!Ready("JoinRoom")) return false;
            if (rooms.Contains(roomName)) Enter(roomName, false);
            else Later(c => c.OnJoinRoomFailed(GameDoesNotExist, "Game does not exist"));
            return true;
        }

        public static bool JoinRandomRoom()
        {
            if (!Ready("JoinRandomRoom")) return false;
            string open = rooms.FirstOrDefault();
            if (open != null) Enter(open, false);
            else Later(c => c.OnJoinRoomFailed(NoRoomToJoin, "No match found"));
            return true;
        }

        static void Enter(string roomName, bool create)
        {
            rooms.Add(roomName);
            Later(c => c.OnJoinedRoom(), () => { CurrentRoom = new Room { Name = roomName }; IsMasterClient = create; });
        }

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            // Prefabs come from the prefabs dictionary rather than from Resources as in PUN, so an
            // unregistered name throws KeyNotFoundException; and where PUN logs an error and
            // returns null outside a room, this stub instantiates without a joined room.
            GameObject go = UnityEngine.Object.Instantiate(prefabs[prefabName], position, rotation);
            PhotonView view = go.GetComponent<PhotonView>();
            view.IsMine = true;
            // IDs here simply count 1, 2, 3 across all views, whereas PUN builds them from the
            // owner's actor number times 1000.
            view.ViewID = ++views;
            return go;
        }

        static void Serialize()
        {
            // Every owned view is written once per frame, in or out of a room, whereas PUN writes
            // at PhotonNetwork.SerializationRate, ten times a second by default, and only in a
            // room.
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(v => v.IsMine))
            {
                view.lastWritten = new PhotonStream(true);
                foreach (IPunObservable o in view.GetComponents<IPunObservable>())
                {
                    try { o.OnPhotonSerializeView(view.lastWritten, new PhotonMessageInfo()); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
