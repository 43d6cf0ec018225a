using UnityEngine;
using Mirror;

/// <summary>
/// Swing grapple on the right mouse button: a rope of fixed length to a point on the grapple layer.
/// isGrappling and grapplePoint are synced so remote copies draw the rope, for this grapple and for
/// GrappleGun's direct one.
/// </summary>
public class swingGrapple : NetworkBehaviour
{
    public Transform gunTip;
    public Transform cam;
    public LayerMask grappleLayer;
    public float maxDistance = 100f;
    public mainMenu isPaused;

    [SyncVar] public bool isGrappling;
    [SyncVar] public Vector3 grapplePoint;

    private bool swinging;
    private float ropeLength;
    private Rigidbody rb;
    private GrappleGun grappleGun;

    void Start()
    {
        isPaused = FindObjectOfType<mainMenu>();
        rb = GetComponent<Rigidbody>();
        grappleGun = GetComponent<GrappleGun>();
    }

    void Update()
    {
        if (!isLocalPlayer || isPaused.isPaused) return;

        if (Input.GetMouseButtonDown(1))
        {
            StartSwing();
        }
        else if (Input.GetMouseButtonUp(1))
        {
            StopGrapple();
        }
    }

    void FixedUpdate()
    {
        if (!swinging) return;

        // The rope pulls once this step would carry the body past ropeLength: the speed that would
        // carry it further out is taken away, and the step ends it at ropeLength, so a fall is
        // caught without bouncing back.
        Vector3 fromPoint = transform.position - grapplePoint;
        float excess = fromPoint.magnitude - ropeLength;
        if ((fromPoint + rb.linearVelocity * Time.fixedDeltaTime).magnitude >= ropeLength)
        {
            Vector3 outward = fromPoint.normalized;
            float away = Mathf.Max(Vector3.Dot(rb.linearVelocity, outward), 0);
            rb.AddForce(-outward * (away + excess / Time.fixedDeltaTime), ForceMode.VelocityChange);
        }
    }

    void StartSwing()
    {
        RaycastHit hit;
        if (!Physics.Raycast(cam.position, cam.forward, out hit, maxDistance, grappleLayer)) return;

        swinging = true;
        ropeLength = Vector3.Distance(transform.position, hit.point);
        CmdSetGrapple(true, hit.point);
    }

    public void StopGrapple()
    {
        if (!swinging) return;
        swinging = false;
        // A direct grapple that is still held keeps the synced rope.
        CmdSetGrapple(grappleGun.isGrappling, grappleGun.grapplePoint);
    }

    public bool IsGrappling()
    {
        return swinging;
    }

    public void fireDirect()
    {
        CmdSetGrapple(true, grappleGun.grapplePoint);
    }

    public void releaseDirect()
    {
        CmdSetGrapple(swinging, grapplePoint);
    }

    [Command]
    void CmdSetGrapple(bool grappling, Vector3 point)
    {
        isGrappling = grappling;
        grapplePoint = point;
    }
}
