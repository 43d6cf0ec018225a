/*
 * Drives a networked first-person player owned by one client. For the owner only, Update calls
 * HandleMovement, which fills in missing scene references, steers the camera from the mouse and
 * wall-run tilt, and handles crouch, slide, sprint, sounds and the speed cap; FixedUpdate then
 * moves the rigidbody and applies jumps. Collision callbacks count touched ground surfaces to
 * decide grounding, set off landing effects and ramp sliding, and tell the server when the player
 * lands so other copies clear their jump flag. Flags set in one of these methods, such as
 * isGrounded, Sliding, rampSliding and Sprinting, steer the others, so their order within a frame
 * matters.
 */
using UnityEngine.UI;
using UnityEngine;
using Photon.Pun;
using TMPro;
using Mirror;

public class movement : NetworkBehaviour
{
    private Rigidbody rb;
    private bool isGrounded;
    /// <summary>
    /// Units per second for ground movement in FixedUpdate; HandleMovement sets it to 10 normally,
    /// 25 while sprinting and wallRunSpeed while wall running.
    /// </summary>
    private float moveSpeed = 10.0f;
    /// <summary>
    /// Speed limit enforced in HandleMovement by rescaling the velocity to this length.
    /// </summary>
    private float maxSpeed = 100f;
    private bool Sliding = false;
    private Quaternion targetRotation;
    public float smoothSpeed = 5;
    public float tiltAngle = 15f;
    private MovementState state;
    public float wallRunSpeed;
    /// <summary>
    /// Yaw and pitch in degrees, summed from mouse input; pitch is clamped to -90..90.
    /// </summary>
    private float rotationX = 0f;
    private float rotationY = 0f;
    /// <summary>
    /// Count of ground-type colliders being touched; the player is grounded while it is above zero,
    /// so touching a floor and a ramp gives 2, and leaving the ramp leaves 1 and keeps isGrounded
    /// true.
    /// </summary>
    private int groundedObjects = 0;

    /// <summary>
    /// Velocity magnitude sampled in HandleMovement; collision callbacks read last frame's value,
    /// roughly the speed before impact. Only the owner updates it, so on other copies it stays 0.
    /// </summary>
    private float currentMovementSpeed;
    public Slider sensitivitySlider;

    private float slideMultiplier;

    private bool Crouching;
    private bool isJumping = false;
    private bool rampSliding;
    private bool Sprinting = false;
    /// <summary>
    /// Seconds until the next slide may start; HandleMovement counts it down to 0.
    /// </summary>
    private float slideCooldown = 0f;

    public wallRunning wr;
    public Camera playerCamera;
    public GrappleGun isGrappling;
    public swingGrapple swingGrapple;
    public mainMenu isPaused;
    public ParticleSystem landingParticles;
    public ParticleSystem bouncyParticles;
    public ParticleSystem fastParticles;
    public AudioSource walkingSound;
    public AudioSource jumpingSound;
    public AudioSource slidingSound;
    public AudioSource fallingSound;
    public AudioSource landingSound;
    public AudioSource bonesCrunchingSound;
    public AudioSource music;

    private Vector3 movementVector;

    public MeshRenderer EyeLeft;
    public MeshRenderer EyeRight;

    public float targetFOV = 60f;
    public float fovSpeed = 5f;

    public bool wallRunning;

    /// <summary>
    /// Runs on every copy: it makes the NetworkTransformReliable sync position and rotation but not
    /// scale, and sets damping and gravity; only the owner plays music.
    /// </summary>
    void Start()
    {
        if (isLocalPlayer)
        {
            music.Play();
        }

        NetworkTransformReliable syncData = GetComponent<NetworkTransformReliable>();
        syncData.syncPosition = true;
        syncData.syncRotation = true;
        syncData.syncScale = false;

        // Takes the first wallRunning and mainMenu found in the scene rather than components on
        // this player.
        wr = FindObjectOfType<wallRunning>();
        isPaused = FindObjectOfType<mainMenu>();
        rb = GetComponent<Rigidbody>();
        // Physics must not spin the body, because yaw is set directly from the mouse in
        // HandleMovement.
        rb.freezeRotation = true;
        rb.linearDamping = 1f;
        rb.angularDamping = 1f;

        // Physics.gravity is global, so this sets gravity for every rigidbody in the scene each
        // time a player starts.
        Physics.gravity = new Vector3(0, -30f, 0);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground") || collision.gameObject.CompareTag("Platform")
            || collision.gameObject.CompareTag("Ramp") || collision.gameObject.CompareTag("bouncySquare"))
        {
            groundedObjects++;
            if (groundedObjects > 0)
            {
                isGrounded = true;
                isJumping = false;
                // Sends the ground contact to the server so that other clients see the jump flag
                // cleared; only the owner may send it.
                if (isLocalPlayer)
                {
                    CmdSyncJump(false);
                }
            }
            // At 20 units/s only the landing sound plays; at 45 both this branch and the
            // bone-crunch branch below run, and the landing particles play again.
            if (currentMovementSpeed > 15f)
            {
                if (isLocalPlayer)
                {
                    landingSound.Play();
                    landingParticles.Play();
                }
                landingParticles.transform.position = this.rb.transform.position + Vector3.down * 1f;
            }
            if (currentMovementSpeed >= 40f)
            {
                if (isLocalPlayer)
                {
                    bonesCrunchingSound.Play();
                    landingParticles.Play();
                }
                landingParticles.transform.position = this.rb.transform.position + Vector3.down * 1f;
            }
        }
        if (collision.gameObject.CompareTag("Ramp"))
        {
            // Ramp sliding starts only if shift is already held when the ramp is touched; damping
            // drops to 0 so speed builds freely, and HandleMovement keeps it there until the
            // player leaves the ramp.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                rb.linearDamping = 0f;
                rb.angularDamping = 0f;
                rampSliding = true;
            }
        }
        if (collision.gameObject.CompareTag("bouncySquare"))
        {
            bouncyParticles.transform.position = this.rb.transform.position + Vector3.down * 1f;
            if (isLocalPlayer)
            {
                bouncyParticles.Play();
            }
            // The upward impulse scales with last frame's speed: at 20 units/s it is 30, and at
            // rest it is 0.
            rb.AddForce(Vector3.up * currentMovementSpeed * 1.5f, ForceMode.Impulse);
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground") || collision.gameObject.CompareTag("Platform")
            || collision.gameObject.CompareTag("Ramp") || collision.gameObject.CompareTag("bouncySquare"))
        {
            // Mirrors the increment in OnCollisionEnter; both methods list the same tags so the
            // count returns to zero.
            groundedObjects--;
            if (groundedObjects == 0)
            {
                isGrounded = false;
            }
        }
        if (collision.gameObject.CompareTag("Ramp"))
        {
            // Leaving a ramp ends ramp sliding and restores the default damping of 1.
            rampSliding = false;
            rb.linearDamping = 1f;
            rb.angularDamping = 1f;
        }
    }
    /// <summary>
    /// Returns the remaining slide cooldown in seconds, which is 0 when a slide is available.
    /// </summary>
    public float GetSlideCooldown()
    {
        return slideCooldown;
    }

    private void changeFov(float fov)
    {
        if (!isLocalPlayer) return;
        targetFOV = fov;
        // Eases toward the target instead of jumping to it: with fovSpeed 5 at 60 fps each call
        // closes about 8% of the gap, so callers repeat it every frame.
        playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, targetFOV, Time.deltaTime * fovSpeed);
    }
    void Update()
    {
        // Hides the owner's own eye meshes from its view; other players' eyes stay visible.
        if (EyeLeft != null && EyeRight != null)
        {
            if (EyeLeft.enabled || EyeRight.enabled)
            {
                if (isLocalPlayer)
                {
                    EyeLeft.enabled = false;
                    EyeRight.enabled = false;
                }
            }
        }

        if (!isLocalPlayer)
        {
            return;
        }

        HandleMovement(); 
    }

    void HandleMovement()
    {
        if (playerCamera == null && isLocalPlayer == true)
        {
            // Falls back to the scene's MainCamera when none is assigned.
            playerCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
            Debug.LogWarning("ONHHN NOOO!");
        }

        // Missing references are searched for across the scene on every frame until one is found.
        if (isGrappling == null)
        {
            isGrappling = FindObjectOfType<GrappleGun>();
        }

        if (swingGrapple == null)
        {
            swingGrapple = FindObjectOfType<swingGrapple>();
        }

        if (isPaused == null)
        {
            isPaused = FindObjectOfType<mainMenu>();
        }

        if (sensitivitySlider == null)
        {
            if (isServer || isLocalPlayer)
            {
                sensitivitySlider = GameObject.FindWithTag("sensitivitySlider").GetComponent<Slider>();
            }
            else
            {
                Debug.LogWarning("Trying to find the sensitivity slider on a non-local player.");
            }
        }

        if (landingParticles == null)
        {
            landingParticles = GameObject.FindWithTag("landingParticles").GetComponent<ParticleSystem>();
        }

        if (bouncyParticles == null)
        {
            bouncyParticles = GameObject.FindWithTag("bouncyParticles").GetComponent<ParticleSystem>();
        }

        // Grappling lowers damping so the rope's pull carries momentum; every other frame resets
        // it to 1, except while ramp sliding, which keeps it at 0.
        if (isGrappling.isGrappling || swingGrapple.IsGrappling())
        {
            rb.linearDamping = 0.1f;
            rb.angularDamping = 0.1f;
        }
        else if (!rampSliding)
        {
            rb.linearDamping = 1f;
            rb.angularDamping = 1f;
        }
        // With no wall run active, the camera follows mouse yaw and pitch directly with zero roll,
        // and the field of view eases back to 60.
        if (wallRunning == false && wr.exitingWall == false)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            playerCamera.transform.rotation = Quaternion.Euler(rotationY, rotationX, 0);

            if (playerCamera.fieldOfView != 60f)
            {
                changeFov(60f);
            }
            
        }
        else
        {
            if (!isLocalPlayer)
            {
                return;
            }

            // While wall running, the camera rolls toward the wall by tiltAngle (15 degrees by
            // default) and the field of view widens to 65, both eased each frame.
            if (wr.wallRight)
            {
                changeFov(65f);

                targetRotation = Quaternion.Euler(rotationY, rotationX, tiltAngle);
                playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
            }
            else if (wr.wallLeft)
            {
                changeFov(65f);

                targetRotation = Quaternion.Euler(rotationY, rotationX, -tiltAngle);
                playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
            }
            slidingSound.Play();
        }

        // Right after leaving a wall, roll eases back to 0 and the field of view back to 60.
        if (wr.exitingWall)
        {
            if (!isLocalPlayer)
            {
                return;
            }
            changeFov(60f);
            targetRotation = Quaternion.Euler(rotationY, rotationX, 0);
            playerCamera.transform.rotation = Quaternion.Slerp(playerCamera.transform.rotation, targetRotation, Time.deltaTime * smoothSpeed);
        }

        // Everything below is skipped while the menu reports paused, which also freezes
        // slideCooldown and currentMovementSpeed.
        if (!isPaused.isPaused)
        {
            if (currentMovementSpeed > 40f)
            {
                fastParticles.Play();
            }

            if (wallRunning)
            {
                state = MovementState.wallRunning;
                moveSpeed = wallRunSpeed;
            }
            else if (!Sprinting)
            {
                // Resets to walking speed each frame unless sprinting; the sprint checks at the
                // end of this method may raise it again.
                moveSpeed = 10f;
            }

            // Reduce the cooldown timer
            slideCooldown = Mathf.Max(slideCooldown - Time.deltaTime, 0);

            currentMovementSpeed = rb.linearVelocity.magnitude;

            // The slide impulse equals the current speed, so sliding at 12 units/s pushes with 12;
            // below 0.1 units/s, as from a standstill, it uses 40 instead.
            slideMultiplier = currentMovementSpeed > 0.1f ? currentMovementSpeed : 40f;

            // Footsteps play only with movement input on the ground and no slide of either kind.
            if ((Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0) && isGrounded && !Sliding && !rampSliding)
            {
                if (!walkingSound.isPlaying)
                {
                    walkingSound.Play();
                }
            }
            else
            {
                if (walkingSound.isPlaying)
                {
                    walkingSound.Stop();
                }
            }

            // Fast motion that is not a slide or a sprint, such as falling, plays the falling
            // sound.
            if (currentMovementSpeed > 20f && !Sliding && !rampSliding && !Sprinting)
            {
                if (!fallingSound.isPlaying)
                {
                    fallingSound.Play();
                }
            }
            else
            {
                if (fallingSound.isPlaying)
                {
                    fallingSound.Stop();
                }
            }

            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");

            // Sensitivity is divided by 10: with the slider at 20, one unit of mouse axis turns 2
            // degrees.
            rotationX += mouseX * sensitivitySlider.value / 10;
            rotationY -= mouseY * sensitivitySlider.value / 10;
            rotationY = Mathf.Clamp(rotationY, -90, 90);

            // The body takes only yaw; pitch is applied to the camera alone.
            transform.rotation = Quaternion.Euler(0, rotationX, 0);

            if (Input.GetKeyDown(KeyCode.LeftShift)) // Or any other key input you want
            {
                // Crouching halves the height and lowers the body by 0.5 so it drops toward the
                // floor; standing up restores the scale without moving it.
                this.rb.transform.localScale = new Vector3(1, 0.5f, 1); // change the scale
                this.rb.transform.position += (Vector3.down * 0.5f);
                Crouching = true;
            }

            if (Input.GetKeyUp(KeyCode.LeftShift)) // Or any other key input you want
            {
                this.rb.transform.localScale = new Vector3(1, 1, 1); // change the scale back to normal
                Crouching = false;
            }

            // A slide needs shift, W, ground contact, no current slide and a cooldown of at most
            // 0.1 s; since the cooldown is reset to 0.5, the next slide can start about 0.4 s
            // later.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.W) && isGrounded &&
                !Sliding && !rampSliding && slideCooldown <= 0.1f)
            {
                Vector3 slideDirection = transform.forward;
                rb.AddForce(slideDirection * slideMultiplier, ForceMode.Impulse);

                Sliding = true;
                slideCooldown = 0.5f;
            }
            else if (Input.GetKey(KeyCode.LeftShift) != true || Input.GetKey(KeyCode.W) != true
                    || isGrounded != true)
            {
                // Releasing shift or W, or leaving the ground, ends the slide so FixedUpdate
                // resumes normal movement.
                Sliding = false;
            }

            // Slope sliding
            RaycastHit hit;
            if (Crouching && rampSliding)
            {
                if (Physics.Raycast(transform.position, Vector3.down, out hit, 1f))
                {
                    // Projecting straight down onto the ramp surface gives the downhill direction;
                    // 2000 per second, about 33 per frame at 60 fps, pulls the crouched player
                    // down the ramp.
                    Vector3 slopeDirection = Vector3.ProjectOnPlane(Vector3.down, hit.normal);
                    Vector3 slideForce = slopeDirection.normalized;

                    rb.AddForce(slideForce * Time.deltaTime * 2000f);
                }
            }

            if (Sliding || rampSliding)
            {
                if (!slidingSound.isPlaying)
                {
                    slidingSound.Play();
                }
            }
            else
            {
                if (slidingSound.isPlaying)
                {
                    slidingSound.Stop();
                }
            }

            // Cap the moving speed
            if (currentMovementSpeed > maxSpeed)
            {
                // Keeps the direction and sets the length to maxSpeed, using the speed measured
                // earlier this frame.
                rb.linearVelocity = rb.linearVelocity.normalized * maxSpeed;
            }

            // Sprinting starts only on the ground and outside a slide, and ends when Control is
            // released or the player leaves the ground.
            if (Input.GetKey(KeyCode.LeftControl) && !Sliding && isGrounded)
            {
                moveSpeed = 25f;
                Sprinting = true;
            }

            if (Input.GetKeyUp(KeyCode.LeftControl))
            {
                moveSpeed = 10f;
                Sprinting = false;
            }

            if (Sprinting && isGrounded == false)
            {
                Sprinting = false;
                moveSpeed = 10f;
            }
        }
    }

    /// <summary>
    /// Only the owner applies input here; other copies get their pose from the network transform.
    /// </summary>
    void FixedUpdate()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if (!isPaused.isPaused)
        {
            // Allow horizontal movement
            if (rampSliding)
            {
                // On a ramp only strafing goes through MovePosition, and downhill motion comes
                // from forces; at moveSpeed 10 and a 0.02 s step this moves 0.2 units per step.
                float moveHorizontal = Input.GetAxis("Horizontal");
                movementVector = transform.right * moveHorizontal * moveSpeed * Time.fixedDeltaTime;
                rb.MovePosition(rb.position + movementVector);
            }
            else if (!Sliding && !isGrappling.isGrappling)
            {
                float moveHorizontal = Input.GetAxis("Horizontal");
                float moveVertical = Input.GetAxis("Vertical");

                // Normalizing keeps diagonal input from moving faster than straight input.
                Vector3 movementDirection = (transform.right * moveHorizontal + transform.forward * moveVertical).normalized;

                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this scales the
                // same way as the ramp branch.
                rb.MovePosition(rb.position + movementDirection * moveSpeed * Time.deltaTime);
            }

            // Jumping
            if (Input.GetKey(KeyCode.Space) && isGrounded && !isJumping)
            {
                // The impulse of 10 is applied once; isJumping blocks repeats until a ground
                // collision clears it.
                rb.AddForce(Vector3.up * 10f, ForceMode.Impulse);
                jumpingSound.Play();
                isJumping = true;
            }
        }


    }

    /// <summary>
    /// Runs on the server when the owner lands: it stores the flag and forwards it to all clients.
    /// </summary>
    [Command]
    private void CmdSyncJump(bool jumpingState)
    {
        isJumping = jumpingState;
        RpcSyncJump(jumpingState);
    }

    [ClientRpc]
    private void RpcSyncJump(bool jumpingState)
    {
        // The owner has already set its own flag, so the RPC only updates the other copies.
        if(isLocalPlayer)
        {
            return;
        }
        isJumping = jumpingState;
    }

    public void slowMusic(float speed)
    {
        // Pitch changes playback speed and tone together; 1 is normal.
        music.pitch = speed;
    }

    /// <summary>
    /// Holds only the wallRunning value, which HandleMovement assigns while wall running.
    /// </summary>
    private enum MovementState
    {
        wallRunning
    }
}
