using UnityEngine;
using Mirror;

/// <summary>
/// Wall run: airborne beside a wall with W held, the player is held up and movement.wallRunning is
/// set; Space jumps off, and exitingWall stays true for a moment so the camera can settle.
/// </summary>
public class wallRunning : NetworkBehaviour
{
    public LayerMask whatIsWall;
    public float wallCheckDistance = 1f;
    public float minJumpHeight = 1.5f;
    public float wallJumpUpForce = 10f;
    public float wallJumpSideForce = 12f;
    public float exitWallTime = 0.2f;

    public bool wallRight;
    public bool wallLeft;
    public bool exitingWall;

    private RaycastHit rightWallHit;
    private RaycastHit leftWallHit;
    private float exitWallTimer;
    private movement pm;
    private Rigidbody rb;

    void Start()
    {
        pm = GetComponent<movement>();
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (!isLocalPlayer) return;

        wallRight = Physics.Raycast(transform.position, transform.right, out rightWallHit, wallCheckDistance, whatIsWall);
        wallLeft = Physics.Raycast(transform.position, -transform.right, out leftWallHit, wallCheckDistance, whatIsWall);
        RaycastHit groundHit;
        bool airborne = !Physics.Raycast(transform.position, Vector3.down, out groundHit, minJumpHeight);

        if ((wallLeft || wallRight) && Input.GetKey(KeyCode.W) && airborne && !exitingWall)
        {
            pm.wallRunning = true;
            if (Input.GetKeyDown(KeyCode.Space))
            {
                WallJump();
            }
        }
        else
        {
            pm.wallRunning = false;
        }

        if (exitingWall)
        {
            exitWallTimer -= Time.deltaTime;
            if (exitWallTimer <= 0)
            {
                exitingWall = false;
            }
        }
    }

    void FixedUpdate()
    {
        if (!isLocalPlayer) return;

        // Held up on the wall: no gravity and no fall while the run lasts.
        rb.useGravity = !pm.wallRunning;
        if (pm.wallRunning && rb.linearVelocity.y < 0)
        {
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
        }
    }

    void WallJump()
    {
        exitingWall = true;
        exitWallTimer = exitWallTime;
        pm.wallRunning = false;

        Vector3 wallNormal = wallRight ? rightWallHit.normal : leftWallHit.normal;
        rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
        rb.AddForce(Vector3.up * wallJumpUpForce + wallNormal * wallJumpSideForce, ForceMode.Impulse);
    }
}
