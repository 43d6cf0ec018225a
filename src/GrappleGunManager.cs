/*
 * Spawns the grapple gun over Photon for the owning client and parents it to the camera. Update
 * re-zeroes the gun's local pose every frame. Through IPunObservable, the writing side sends the
 * gun's world position and rotation, and a reader applies them where it holds an instance. A
 * master client also spawns a gun when the entering player is local.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class GrappleGunManager : MonoBehaviourPunCallbacks, IPunObservable
{
    [Header("Grapple Gun Settings")]
    public GameObject grappleGunPrefab;
    public Transform cameraTransform;

    private GameObject grappleGunInstance;

    void Start()
    {
        if (photonView.IsMine)
        {
            InstantiateGrappleGun();
        }
    }

    private void InstantiateGrappleGun()
    {
        // PhotonNetwork.Instantiate looks the prefab up by name, so grappleGunPrefab.name must
        // name a prefab Photon can find.
        grappleGunInstance = PhotonNetwork.Instantiate(grappleGunPrefab.name, cameraTransform.position, cameraTransform.rotation);
        grappleGunInstance.transform.SetParent(cameraTransform);
        grappleGunInstance.transform.localPosition = Vector3.zero;
        grappleGunInstance.transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        if (photonView.IsMine)
        {
            if (grappleGunInstance != null)
            {
                // Reset every frame, so the gun stays at the camera's origin whatever else moves
                // it.
                grappleGunInstance.transform.localPosition = Vector3.zero;
                grappleGunInstance.transform.localRotation = Quaternion.identity;
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // Position is sent first, then rotation; the reading branch must take them in the same
            // order.
            stream.SendNext(grappleGunInstance.transform.position);
            stream.SendNext(grappleGunInstance.transform.rotation);
        }
        else if (grappleGunInstance != null)
        {
            // grappleGunInstance is only assigned where this client spawned it; other clients'
            // copies hold none to place.
            grappleGunInstance.transform.position = (Vector3)stream.ReceiveNext();
            grappleGunInstance.transform.rotation = (Quaternion)stream.ReceiveNext();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Both conditions must hold: this client is master and the entering player is the
            // local one.
            if (newPlayer.IsLocal)
            {
                InstantiateGrappleGun();
            }
        }
    }
}
