/*
 * Drives the local player's colour from three text fields that hold percentages from 0 to 100.
 * Each frame Update finds the local player object and its PlayerColor. Until initialized is set,
 * it starts a delayed coroutine that fills the fields from randomColor. It then parses the fields
 * and passes them on as 0–1 channel values.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class ColorSetting : NetworkBehaviour
{
    public TMP_InputField settingsR;
    public TMP_InputField settingsG;
    public TMP_InputField settingsB;

    private PlayerColor playerColorScript;

    private bool initialized = false; // Prevent infinite update calls
    [SerializeField] private GameObject localPlayer;

    void Update()
    {
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            // Only a Player-tagged object whose parent holds a NetworkIdentity marked local is
            // accepted; the null-conditional skips objects with no parent.
            NetworkIdentity identity = player.transform.parent?.GetComponent<NetworkIdentity>();
            if (identity != null && identity.isLocalPlayer)
            {
                localPlayer = player;
                break;
            }
        }

        if (localPlayer != null)
        {
            playerColorScript = localPlayer.GetComponent<PlayerColor>();

            if (!initialized)
            {
                // initialized turns true only when a coroutine finishes, so each Update before
                // then starts another one.
                StartCoroutine(
                    WaitAndCallDefaultValues(0.5f)
                    ); // Small delay for inputs to work properly
            }
        }

        if (playerColorScript == null) return;

        if (int.TryParse(settingsR.text, out int r) &&
            int.TryParse(settingsG.text, out int g) &&
            int.TryParse(settingsB.text, out int b))
        {
            // Each channel must lie in 0..100 inclusive, e.g. 50, 100, 0 becomes 0.5, 1, 0;
            // unparsable or out-of-range text leaves the colour unchanged that frame.
            if (r < 101 && g < 101 && b < 101 && r >= 0 && g >= 0 && b >= 0)
            {
                playerColorScript.ChangeColorFromUI(r / 100f, g / 100f, b / 100f);
            }
        }
    }

    System.Collections.IEnumerator WaitAndCallDefaultValues(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (playerColorScript != null)
        {
            settingsR.text = Mathf.RoundToInt(playerColorScript.randomColor.r * 100).ToString();
            settingsG.text = Mathf.RoundToInt(playerColorScript.randomColor.g * 100).ToString();
            settingsB.text = Mathf.RoundToInt(playerColorScript.randomColor.b * 100).ToString();
            initialized = true;
        }
    }
}
