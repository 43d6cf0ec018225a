/*
 * Keeps only the locally owned player's camera and audio listener active under Photon. Start looks
 * both up in the children and logs when either is missing. It then disables them on copies owned
 * by others and enables them on the owner's copy. Without this every spawned player would render
 * and listen, and Unity warns when more than one AudioListener is active.
 */
using UnityEngine;
using Photon.Pun;

public class PlayerSetup : MonoBehaviourPunCallbacks
{
    private Camera playerCamera;
    private AudioListener audioListener;

    private void Start()
    {
        // Returning here skips every lookup, so a missing PhotonView leaves the camera and
        // listener in their prefab state.
        if (photonView == null)
        {
            Debug.LogError("PhotonView is null in PlayerSetup!");
            return;
        }

        // Find the camera in the prefab hierarchy
        playerCamera = GetComponentInChildren<Camera>();
        if (playerCamera == null)
        {
            Debug.LogError("No camera found in player prefab! Check hierarchy.", gameObject);
        }

        // Find audio listener
        audioListener = GetComponentInChildren<AudioListener>();
        if (audioListener == null)
        {
            Debug.LogWarning("No AudioListener found in player prefab.", gameObject);
        }

        // Disable camera and audio listener if this isn't the local player
        if (!photonView.IsMine)
        {
            if (playerCamera != null)
            {
                playerCamera.enabled = false;
            }
            if (audioListener != null)
            {
                audioListener.enabled = false;
            }
        }
        else
        {
            // For local player, ensure camera and listener are enabled
            if (playerCamera != null)
            {
                playerCamera.enabled = true;
                Debug.Log("Local player camera enabled", playerCamera);
            }
            if (audioListener != null)
            {
                audioListener.enabled = true;
                Debug.Log("Local player audio listener enabled", audioListener);
            }
        }
    }
}
