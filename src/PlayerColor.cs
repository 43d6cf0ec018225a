/*
 * Gives each player a random body colour, which the owner picks in Start and sends to the server;
 * the server stores it in a synced field and also broadcasts it by RPC, and a UI can request other
 * colours through the same command. Every path checks the tagged flag first and does nothing while
 * it is set.
 */
using Mirror;
using UnityEngine;
public class PlayerColor : NetworkBehaviour
{
    public ObjectStatus tagged;
    // Synced so that a client connecting later gets the colour too; the RPC reaches only those
    // already connected.
    [SyncVar(hook = nameof(OnColorChanged))]
    private Color playerColor;
    public Color randomColor;
    void Start()
    {
        if (isLocalPlayer)
        {
            // Each channel is a Random.value in 0..1, so any RGB colour can come out.
            playerColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
            randomColor = playerColor;
            CmdSetColor(playerColor.r, playerColor.g, playerColor.b); // Call on server
        }

    }
    [Command]
    public void CmdSetColor(float r, float g, float b)
    {
        if (tagged.tagged)
        {
            return;
        }
        playerColor = new Color(r, g, b);
        SetColorClient(r, g, b);
    }

    [ClientRpc]
    void SetColorClient(float r, float g, float b)
    {
        if (tagged.tagged)
        {
            return;
        }
        GetComponent<MeshRenderer>().material.color = new Color(r, g, b);
    }

    void OnColorChanged(Color oldColor, Color newColor)
    {
        if (tagged.tagged)
        {
            return;
        }
        GetComponent<MeshRenderer>().material.color = newColor;
    }
    
    public void ChangeColorFromUI(float r, float g, float b)
    {
        if (tagged.tagged)
        {
            return;
        }
        CmdSetColor(r, g, b);
    }
}
