using Mirror;
using UnityEngine;
/// <summary>
/// Networked tagged flag; a change swaps the first child's material between the infected and
/// default materials.
/// </summary>
public class ObjectStatus : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnTaggedChanged))]
    public bool tagged;

    void OnTaggedChanged(bool oldValue, bool newValue)
    {
        // Update the material whenever `tagged` changes
        if (gameObject.transform.childCount > 0)  // Check if child exists without relying on bool
        {
            gameObject.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material =
                newValue ? FindObjectOfType<Tag>().infected : FindObjectOfType<Tag>().Default;
        }
    }
}
