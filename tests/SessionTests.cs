/*
 * Drives the game through Play script lines to check Mirror hosting with remote players joining
 * and leaving, Steam being required to host, Photon room creation, joining by name or at random,
 * refused room requests, and the Photon player's camera and gun. Every test opens with Play.Start
 * or Play.Host, which restart Program, so no test depends on state left by another. Console text
 * is checked through Play.Output, which captures only what the given lines print.
 */
using UnityEngine;
using Mirror;
using Photon.Pun;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// Looked up on every access, so it finds the menu of whichever scene the latest Program.Start
    /// built.
    /// </summary>
    static mainMenu Menu => Object.FindObjectOfType<mainMenu>();

    [Fact]
    public void HostSpawnsTheLocalPlayerAndOtherClientsJoinAndLeave()
    {
        Play.Host();
        // NetworkPlayer0 is the host's own player, spawned once the start button is clicked.
        GameObject host = Program.Find("NetworkPlayer0");
        Assert.True(host.GetComponent<NetworkIdentity>().isLocalPlayer);
        Assert.Same(host.GetComponentInChildren<Camera>(), Menu.playerCamera);
        Assert.True(Menu.playerCamera.enabled);

        // The join message must appear within the captured lines, so it is printed in the frame
        // that follows the join.
        Assert.Contains("Player added to the list", Play.Output("join 3 0 0", "frames 1"));
        GameObject other = Program.Find("NetworkPlayer1");
        Assert.False(other.GetComponent<NetworkIdentity>().isLocalPlayer);
        Assert.False(other.transform.Find("Player/Camera").GetComponent<Camera>().enabled);
        // The first child is the moving body; its position before W is kept to show that input
        // moves only the local player.
        Vector3 otherAt = other.transform.GetChild(0).position;
        Play.Run("down W", "frames 20", "up W");
        Assert.True(host.transform.GetChild(0).position.z > 2);
        // Compared to two decimal places, so small drift still passes.
        Assert.Equal(otherAt.z, other.transform.GetChild(0).position.z, 2);

        Play.Run("leave NetworkPlayer1", "frames 1");
        Assert.Null(Program.Find("NetworkPlayer1"));
        // Only the host's ObjectStatus remains, so leaving removes the whole player object.
        Assert.Single(Object.FindObjectsOfType<ObjectStatus>());
    }

    [Fact]
    public void HostingNeedsSteam()
    {
        Play.Start("frames 1");
        // Destroy takes effect at the end of the frame, which is why a frame runs before the host
        // button is clicked.
        Object.Destroy(Object.FindObjectOfType<SteamManager>());
        Play.Run("frames 1", "click HostButton", "frames 1");
        Assert.False(NetworkManager.singleton.isNetworkActive);
        Assert.False(Menu.steamlobby.joined);
    }

    [Fact]
    public void CreatingARoomJoinsItAndLoadsGameScene()
    {
        // The typed name has surrounding spaces, yet the room is named "mine", so the name is
        // trimmed before creation.
        Play.Start("frames 2", "click StartButton", "click CreateButton", "type CreateField  mine ", "click CreateGame", "frames 2");
        Assert.Equal("mine", PhotonNetwork.CurrentRoom.Name);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal("PlayerSpawner", Program.Find("PlayerSpawner").name);
        Assert.True(Menu.canvas.enabled && !Menu.multiplayerUI.enabled);
    }

    [Fact]
    public void JoiningByNameOrAtRandom()
    {
        // The room line makes a room named other exist beforehand; joining it leaves this client
        // not the master.
        Play.Start("room other", "frames 2", "click StartButton", "click JoinButton", "type JoinField other", "click JoinGame", "frames 2");
        Assert.Equal("other", PhotonNetwork.CurrentRoom.Name);
        Assert.False(PhotonNetwork.IsMasterClient);

        Play.Start("room open", "frames 2", "click StartButton", "click RandomRoomButton", "frames 2");
        Assert.Equal("open", PhotonNetwork.CurrentRoom.Name);

        // No open room: the fallback creates one from the create field.
        Play.Start("frames 2", "click StartButton", "click CreateButton", "type CreateField fresh", "click RandomRoomButton", "frames 3");
        Assert.Equal("fresh", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void RoomRequestsAreRefused()
    {
        // No frame has run yet, so the client is not connected and room requests are refused.
        Play.Start();
        Assert.Contains("Not connected to Master Server", Play.Output("click CreateGame", "click JoinGame", "click RandomRoomButton"));
        Play.Run("frames 2", "click StartButton", "click CreateButton");
        // A name made only of spaces counts as empty.
        Assert.Contains("Room name cannot be empty", Play.Output("type CreateField   ", "click CreateGame"));
        Assert.Contains("No available rooms", Play.Output("click RandomRoomButton", "frames 2"));
        // The room line makes "taken" exist already, so creating it fails.
        Assert.Contains("Failed to create room", Play.Output("room taken", "type CreateField taken", "click CreateGame", "frames 2"));
        Assert.Contains("Failed to join room", Play.Output("click JoinButton", "type JoinField nowhere", "click JoinGame", "frames 2"));
        Assert.Null(PhotonNetwork.CurrentRoom);
    }

    [Fact]
    public void ThePhotonPlayerSpawnsWithItsGunPinnedToItsCamera()
    {
        Play.Start("frames 2", "click StartButton", "click CreateButton", "type CreateField r", "click CreateGame", "frames 3");
        // The spawned player carries the prefab name with the clone suffix and stands at
        // SpawnPoint.
        GameObject player = Program.Find("playerPrefab(Clone)");
        Assert.Equal(Program.Find("SpawnPoint").transform.position, player.transform.position);
        Camera camera = player.GetComponentInChildren<Camera>();
        Assert.True(camera.enabled && camera.GetComponent<AudioListener>().enabled);
        Transform gun = Program.Find("grappleGun(Clone)").transform;
        Assert.Same(camera.transform, gun.parent);

        // The gun is moved off its camera; one frame later it is back at local zero, so it is
        // pinned every frame.
        gun.localPosition = Vector3.one;
        Play.Run("frames 1");
        Assert.Equal(Vector3.zero, gun.localPosition);
        // The owner writes the gun's position and then its rotation, in that order, to its stream.
        Assert.Equal(new object[] { gun.position, gun.rotation }, player.GetComponent<PhotonView>().lastWritten.ToArray());

        // Another client's copy keeps its camera and listener off.
        GameObject copy = Object.Instantiate(PhotonNetwork.prefabs["playerPrefab"]);
        // One frame lets the copy's setup run before its camera and listener are checked.
        Play.Run("frames 1");
        Assert.False(copy.GetComponentInChildren<Camera>().enabled || copy.GetComponentInChildren<AudioListener>().enabled);
        // It reads the owner's stream with no gun of its own.
        copy.GetComponent<GrappleGunManager>().OnPhotonSerializeView(new PhotonStream(false, player.GetComponent<PhotonView>().lastWritten.ToArray()), new PhotonMessageInfo());
    }
}
