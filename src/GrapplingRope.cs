/*
 * Draws the rope for both grapple kinds on one LineRenderer. For the local player, Update picks
 * currentMode from a left or right click. LateUpdate then draws a spring-animated wavy rope from
 * either GrappleGun or swingGrapple. For other players it draws a straight two-point line while
 * their swingGrapple reports grappling. A positionCount of zero marks a rope that has not started,
 * and ResetRope and DisableRope return the line to that state.
 */
using UnityEngine;
using Mirror;

public class GrapplingRope : NetworkBehaviour
{
    /// <summary>
    /// Its Value multiplies every point's wave offset, so the wave shrinks and grows with it; Awake
    /// sets its target to 0.
    /// </summary>
    private Spring spring;
    public LineRenderer lineRenderer;
    public GrappleGun grappleGun;
    public swingGrapple swingGrappleGun;
    public GrappleMode currentMode = GrappleMode.Direct;

    /// <summary>
    /// Number of rope segments; the line has quality + 1 points, e.g. 20 gives 21.
    /// </summary>
    public int quality;
    public float damper;
    public float strength;
    public float velocity;
    public float waveCount;
    public float waveHeight;
    public AnimationCurve affectCurve;

    private Vector3 currentGrapplePosition;

    public enum GrappleMode { Direct, Swinging }
    void Awake()
    {
        if (lineRenderer == null)
        {
            // Falls back to the LineRenderer on the object tagged grappleGun when none is
            // assigned.
            lineRenderer = GameObject.FindWithTag("grappleGun").GetComponent<LineRenderer>();
        }

        spring = new Spring();
        spring.SetTarget(0);

        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
            // positionCount 0 is the idle marker that the draw methods test to restart the spring.
            lineRenderer.positionCount = 0;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so this frame's mode change and gun state are already in
    /// place when the rope is drawn.
    /// </summary>
    void LateUpdate()
    {
        // This section is critical: managing both LOCAL and REMOTE client ropes
        if (!isLocalPlayer)
        {
            // For remote players, check if the network state indicates they're grappling
            if (swingGrappleGun != null && swingGrappleGun.isGrappling)
            {
                // Draw the rope for remote player
                DrawRemotePlayerRope();
            }
            else
            {
                // Ensure rope is disabled if not grappling
                DisableRope();
            }
        }
        else
        {
            // Local player rope drawing
            if (currentMode == GrappleMode.Direct)
            {
                DrawDirectRope();
            }
            else if (currentMode == GrappleMode.Swinging)
            {
                DrawSwingingRope();
            }
        }
    }

    void DrawRemotePlayerRope()
    {
        // Ensure line renderer is valid
        if (lineRenderer == null) return;

        // Explicitly enable and set up the rope for remote players
        if (!lineRenderer.enabled)
        {
            lineRenderer.enabled = true;
        }

        // Ensure two positions: start and grapple point
        if (lineRenderer.positionCount != 2)
        {
            lineRenderer.positionCount = 2;
        }

        // Use the current world positions of the remote player
        lineRenderer.SetPosition(0, swingGrappleGun.gunTip.position);
        // Remote ropes are straight, with no spring, from the swing gun's gunTip to its
        // grapplePoint as this client sees them.
        lineRenderer.SetPosition(1, swingGrappleGun.grapplePoint);
    }

    void DrawDirectRope()
    {
        if (!grappleGun.isGrappling)
        {
            ResetRope();
            return;
        }

        // First frame of a new rope: the spring gets its starting velocity and the line is sized
        // to quality + 1 points.
        if (lineRenderer.positionCount == 0)
        {
            spring.SetVelocity(velocity);
            lineRenderer.positionCount = quality + 1;
        }

        if (!lineRenderer.enabled)
        {
            lineRenderer.enabled = true;
        }

        spring.SetDamper(damper);
        spring.SetStrength(strength);
        spring.Update(Time.deltaTime);

        Vector3 grapplePoint = grappleGun.grapplePoint;
        Vector3 gunTipPosition = grappleGun.grappleTip.position;
        // up is perpendicular to the rope's direction, so the wave is drawn sideways to the rope
        // rather than along it.
        Vector3 up = Quaternion.LookRotation((grapplePoint - gunTipPosition).normalized) * Vector3.up;

        // The visible end eases toward the target instead of jumping; at 60 fps each frame covers
        // 12/60 = 20% of the remaining gap.
        currentGrapplePosition = Vector3.Lerp(currentGrapplePosition, grapplePoint, Time.deltaTime * 12f);

        for (int i = 0; i < quality + 1; i++)
        {
            // delta runs from 0 at the gun tip to 1 at the far end, e.g. quality 4 gives 0, .25,
            // .5, .75, 1.
            float delta = i / (float)quality;
            // Sine of waveCount half-periods along the rope, scaled by waveHeight, the spring's
            // Value and affectCurve at that point; sin(0) is 0, so the tip end stays on the gun.
            Vector3 offset = up * waveHeight * Mathf.Sin(delta * waveCount * Mathf.PI) * spring.Value * affectCurve.Evaluate(delta);
            lineRenderer.SetPosition(i, Vector3.Lerp(gunTipPosition, currentGrapplePosition, delta) + offset);
        }
    }

    /// <summary>
    /// Same steps as DrawDirectRope, but reads its points from swingGrappleGun and also stops when
    /// that is null.
    /// </summary>
    void DrawSwingingRope()
    {
        if (swingGrappleGun == null || !swingGrappleGun.isGrappling)
        {
            ResetRope();
            return;
        }

        if (lineRenderer.positionCount == 0)
        {
            spring.SetVelocity(velocity);
            lineRenderer.positionCount = quality + 1;
        }

        if (!lineRenderer.enabled)
        {
            lineRenderer.enabled = true;
        }

        spring.SetDamper(damper);
        spring.SetStrength(strength);
        spring.Update(Time.deltaTime);

        Vector3 grapplePoint = swingGrappleGun.grapplePoint;
        Vector3 gunTipPosition = swingGrappleGun.gunTip.position;
        Vector3 up = Quaternion.LookRotation((grapplePoint - gunTipPosition).normalized) * Vector3.up;

        currentGrapplePosition = Vector3.Lerp(currentGrapplePosition, grapplePoint, Time.deltaTime * 12f);

        for (int i = 0; i < quality + 1; i++)
        {
            float delta = i / (float)quality;
            Vector3 offset = up * waveHeight * Mathf.Sin(delta * waveCount * Mathf.PI) * spring.Value * affectCurve.Evaluate(delta);
            lineRenderer.SetPosition(i, Vector3.Lerp(gunTipPosition, currentGrapplePosition, delta) + offset);
        }
    }

    void ResetRope()
    {
        DisableRope();

        // Reset origin point based on the current mode
        if (currentMode == GrappleMode.Direct)
        {
            // Restarting at the gun tip makes the next rope grow outward from the gun through the
            // Lerp.
            currentGrapplePosition = grappleGun.grappleTip.position;
        }
        else if (currentMode == GrappleMode.Swinging)
        {
            currentGrapplePosition = swingGrappleGun.gunTip.position;
        }
    }

    void DisableRope()
    {
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0; // Explicitly reset position count
        }
    }

    public void SwitchMode(GrappleMode newMode)
    {
        if (currentMode != newMode)
        {
            // Force stop any current grappling from swing mode
            if (currentMode == GrappleMode.Swinging && swingGrappleGun != null)
            {
                // Leaving swing mode stops the swing grapple, so no swing carries on without its
                // rope.
                swingGrappleGun.StopGrapple();
            }

            currentMode = newMode;
            ResetRope(); // Fully reset the rope on mode switch
        }
    }

    void Update()
    {
        // Only the local player can control grapples
        if (!isLocalPlayer) return;

        // Only a fresh press switches mode; ResetGrapplePoint runs first, so it acts on the mode
        // being left.
        if (Input.GetMouseButtonDown(0)) // Left click (Direct mode)
        {
            ResetGrapplePoint();
            currentMode = GrappleMode.Direct;
        }
        else if (Input.GetMouseButtonDown(1)) // Right click (Swinging mode)
        {
            ResetGrapplePoint();
            currentMode = GrappleMode.Swinging;
        }
    }

    private void ResetGrapplePoint()
    {
        if (currentMode == GrappleMode.Direct)
        {
            ResetRope();
        }
        else if (currentMode == GrappleMode.Swinging && swingGrappleGun != null)
        {
            currentGrapplePosition = swingGrappleGun.gunTip.position; // Smooth reset
            swingGrappleGun.StopGrapple();
        }
        DisableRope(); // Ensure rope is disabled

    }
}
