/*
 * Shows each player's Steam name above them: the owning client reads its persona name and sends it
 * by command, the server stores it in a synced field, and the hook writes it into the text on
 * every client.
 */
using TMPro;
using Mirror;
using UnityEngine;

public class NameTag : NetworkBehaviour
{
    public TextMeshPro textMeshPro;    

    [SyncVar(hook = nameof(OnUsernameChanged))]
    public string playerUsername;

    void Start()
    {
        if (SteamManager.Initialized && isLocalPlayer)  
        {
            string playerName = Steamworks.SteamFriends.GetPersonaName();
            CmdSetUsername(playerName);
        }
    }
    void Update()
    {
        if (isLocalPlayer) return;  // Skip rotation for local player

        Camera mainCamera = Camera.main;

        if (mainCamera != null)
        {
            // Zeroing x and z keeps only the turn about the vertical axis, so the tag faces the
            // viewer without tipping over.
            Quaternion targetRotation = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
            targetRotation.x = 0;
            targetRotation.z = 0;


            textMeshPro.transform.rotation = targetRotation;
        }
    }
    void OnUsernameChanged(string oldUsername, string newUsername){
        textMeshPro.text = newUsername;
    }
    [Command]
    void CmdSetUsername(string username){
        playerUsername = username;
    }
}
