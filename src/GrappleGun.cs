/*
 * Runs the direct grapple for the local player. Each frame CheckForSwingPoints casts from the
 * camera, stores the hit in predictionHit and moves predictionPoint onto it. A left-click fires at
 * that point, gives the player one impulse toward it and starts a timer. Releasing the button or
 * letting the timer run out ends the grapple, and each of these also calls swingGrapple.
 * UpdateLineRenderer runs on every instance and shows or hides the line from the grappling flag.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class GrappleGun : NetworkBehaviour {
    public Transform player;
    public LineRenderer lineRenderer;
    public LayerMask grappleLayer;
    private Vector3 startPosition;
    public Vector3 grapplePoint;
    public bool isGrappling;
    public mainMenu isPaused;
    public Transform grappleTip;
    private float grappleLineTimer;
    public AudioSource grappleSound;
    public Camera playerCamera;
    public RaycastHit predictionHit;
    public float predictionSphereCastRadius;
    public Transform playerCameraTransform;
    public Transform predictionPoint;
    public swingGrapple swingGrapple;

    public float maxDistance = 1000f;
    public float flingForce = 100f;
    public float grappleLineDuration = 0.5f;
    [HideInInspector]
    public bool grappling;

    void Start()
    {
        isPaused = FindObjectOfType<mainMenu>();
        lineRenderer.enabled = false;
        lineRenderer.positionCount = 2;
        lineRenderer.startWidth = 0.05f;
        lineRenderer.endWidth = 0.05f;
        lineRenderer.receiveShadows = false;
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lineRenderer.allowOcclusionWhenDynamic = false;
    }

    void Update()
    {
        if (isLocalPlayer)
        {
            CheckForSwingPoints();

            // isPaused is the scene's mainMenu found in Start; while its flag is set, clicks and
            // the line timer are ignored.
            if (!isPaused.isPaused)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    FireGrapple();
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    ReleaseGrapple();
                    swingGrapple.releaseDirect();
                }

                // The timer ends a grapple after grappleLineDuration seconds, e.g. 0.5 s, even
                // while the button is still held.
                if (isGrappling)
                {
                    grappleLineTimer -= Time.deltaTime;
                    if (grappleLineTimer <= 0)
                    {
                        ReleaseGrapple();
                        swingGrapple.releaseDirect();
                    }
                }
            }
        }
        // Outside the local-player check, so every instance updates its line from the grappling
        // flag.
        UpdateLineRenderer();
    }

    void UpdateLineRenderer()
    {
        if (grappling && lineRenderer != null)
        {
            // Setup and the sound run only on the frame the line turns on, so the sound is not
            // restarted every frame.
            if (!lineRenderer.enabled)
            {
                lineRenderer.enabled = true;
                lineRenderer.positionCount = 2;
                if (grappleSound != null && !grappleSound.isPlaying)
                {
                    grappleSound.Play();
                }
            }
            lineRenderer.SetPosition(0, grappleTip.position);
            lineRenderer.SetPosition(1, grapplePoint);
        }
        else
        {
            if (lineRenderer != null)
            {
                lineRenderer.enabled = false;
            }
        }
    }

    public void FireGrapple()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (!isPaused.isPaused)
        {
           
            // A miss leaves RaycastHit at its default, with a zero point, so firing with nothing
            // aimed at does nothing.
            if (predictionHit.point == Vector3.zero)
            {
              
                return;
            }
            grapplePoint = predictionHit.point;
            isGrappling = true;

            // One-off impulse along the unit direction, e.g. flingForce 100 changes velocity by
            // 100 divided by the body's mass.
            Vector3 direction = (grapplePoint - player.position).normalized;
            player.GetComponent<Rigidbody>().AddForce(direction * flingForce, ForceMode.Impulse);

            grappling = true;
            grappleLineTimer = grappleLineDuration;
            swingGrapple.fireDirect();
        }
    }

    public void ReleaseGrapple()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        if (!isPaused.isPaused)
        {
            isGrappling = false;
            grappling = false;
        }
    }

    private void CheckForSwingPoints()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        
        // Aiming is frozen while grappling, so predictionHit keeps the point that was fired at.
        if (isGrappling)
        {
           
            return;
        }

        RaycastHit sphereCastHit;
        Physics.SphereCast(playerCameraTransform.position, predictionSphereCastRadius, playerCameraTransform.forward,
                            out sphereCastHit, maxDistance, grappleLayer);

        RaycastHit raycastHit;
        Physics.Raycast(playerCameraTransform.position, playerCameraTransform.forward, out raycastHit, maxDistance, grappleLayer);

        Vector3 realHitPoint;

        // The exact ray takes priority; the sphere cast of radius predictionSphereCastRadius is
        // used only when the ray misses, which gives some aiming tolerance.
        if (raycastHit.point != Vector3.zero)
            realHitPoint = raycastHit.point;
        else if (sphereCastHit.point != Vector3.zero)
            realHitPoint = sphereCastHit.point;
        else
            realHitPoint = Vector3.zero;

        if (realHitPoint != Vector3.zero)
        {
            predictionPoint.gameObject.SetActive(true);
            predictionPoint.position = realHitPoint;
        }
        else
        {
            predictionPoint.gameObject.SetActive(false);
            predictionPoint.position = realHitPoint;
        }
        // predictionHit follows the same priority, so FireGrapple sees a zero point when both
        // casts missed.
        predictionHit = raycastHit.point == Vector3.zero ? sphereCastHit : raycastHit;
    }
}
