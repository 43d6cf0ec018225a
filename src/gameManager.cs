/*
 * Handles the Photon lobby flow for the menu. Start connects with the region fixed, unless already
 * connected. OnConnectedToMaster sets the flag that the room methods check and joins the lobby.
 * Create and join read trimmed names from the two input fields. Joining a room loads gameScene
 * through PhotonNetwork.LoadLevel, and failures are logged.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class gameManager : MonoBehaviourPunCallbacks
{
    public TMP_InputField input_Create;
    public TMP_InputField input_Join;
    private bool isConnectedToMaster = false;

    void Start()
    {
        if(!PhotonNetwork.IsConnected)
        {
            Debug.Log("🔄 Connecting to Photon...");
            // The region is written into the shared server settings before connecting, so this
            // connection uses it.
            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "us"; 
            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            Debug.Log("✅ Already connected to Photon.");
        }
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("✅ Connected to Master Server!");
        // CreateRoom, JoinRoom and JoinRandomRoom proceed only once this is true; OnDisconnected
        // clears it again.
        isConnectedToMaster = true;
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        Debug.Log("🏠 Joined Lobby. Now you can create or join a room.");
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogError($"❌ Disconnected from Photon: {cause}");
        isConnectedToMaster = false;
    }

    public void CreateRoom()
    {
        if (!isConnectedToMaster)
        {
            Debug.LogError("❌ Cannot create room. Not connected to Master Server.");
            return;
        }

        // Trimming means a name of only spaces counts as empty and is refused.
        string roomName = input_Create.text.Trim();

        if (!string.IsNullOrEmpty(roomName))
        {
            PhotonNetwork.CreateRoom(roomName);
            Debug.Log("🚪 Creating Room: " + roomName);
        }
        else
        {
            Debug.LogError("❌ Room name cannot be empty!");
        }
    }

    public void JoinRoom()
    {
        if (!isConnectedToMaster)
        {
            Debug.LogError("❌ Cannot join room. Not connected to Master Server.");
            return;
        }

        string roomName = input_Join.text.Trim();

        if (!string.IsNullOrEmpty(roomName))
        {
            PhotonNetwork.JoinRoom(roomName);
            Debug.Log("🔗 Joining Room: " + roomName);
        }
        else
        {
            Debug.LogError("❌ Room name cannot be empty!");
        }
    }

    public void JoinRandomRoom()
    {
        if (!isConnectedToMaster)
        {
            Debug.LogError("❌ Cannot join room. Not connected to Master Server.");
            return;
        }

        Debug.Log("🔄 Attempting to join a random room...");
        PhotonNetwork.JoinRandomRoom();
    }

    public override void OnJoinedRoom()
    {
        Debug.Log($"🎮 Joined Room: {PhotonNetwork.CurrentRoom.Name}");
        // PhotonNetwork.LoadLevel rather than a local scene load lets Photon sync the scene when
        // automatic scene sync is on.
        PhotonNetwork.LoadLevel("gameScene");
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // For this return code the code falls back to CreateRoom, which takes its name from
        // input_Create and refuses an empty one.
        if (returnCode == 32751)
        {
            Debug.LogWarning("⚠\uFE0F No available rooms. Creating a room...");
            CreateRoom();
        }
        else
        {
            Debug.LogError("❌ Failed to join room: " + message);
        }
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogError("❌ Failed to create room: " + message);
    }
}
