/*
 * When Photon is connected and ready, Start spawns a networked player from the resource named
 * "playerPrefab" at spawnPoint's position and rotation.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;
using TMPro;

public class PlayerSpawner : MonoBehaviour
{
    public GameObject playerPrefab;
    public Transform spawnPoint;
    private void Start()
    {
        if (PhotonNetwork.IsConnectedAndReady)
        {
            PhotonNetwork.Instantiate("playerPrefab", spawnPoint.position, spawnPoint.rotation);
        }
    }
}
