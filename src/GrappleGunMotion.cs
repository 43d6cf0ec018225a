using UnityEngine;

public class GrappleGunMotion : MonoBehaviour
{
    [Header("Sway Settings")]
    [SerializeField] private float smooth = 5f;
    [SerializeField] private float swayMultiplier = 1f;
    [SerializeField] private float lagSpeed = 10f; // Adjust this value for desired lag effect

    [Header("Lag Settings")]
    [SerializeField] private Transform cameraTransform; // Reference to the main camera
    private Quaternion originalRotation;
    private Vector3 originalPosition;

    [Header("Breathing Settings")]
    [SerializeField] private float breathAmount = 0.001f;  // Subtle up/down amount
    [SerializeField] private float breathSpeed = 0.1f;     // Speed of breathing effect
    private float breathTimer = 0f;

    void Start()
    {
        originalRotation = transform.localRotation;
        originalPosition = transform.localPosition;
    }

    /// <summary>
    /// Each frame the gun slerps toward camera rotation plus a mouse-driven tilt, so fast turns
    /// make it trail and then catch up.
    /// </summary>
    void Update()
    {
        // Get mouse movement input
        float mouseX = Input.GetAxisRaw("Mouse X") * swayMultiplier;
        float mouseY = Input.GetAxisRaw("Mouse Y") * swayMultiplier;

        // Calculate rotations based on mouse movement
        Quaternion rotationX = Quaternion.AngleAxis(-mouseY, Vector3.right);
        // Sway is in degrees per frame of raw mouse delta, times swayMultiplier, applied on top of
        // the original local rotation.
        Quaternion rotationY = Quaternion.AngleAxis(mouseX, Vector3.up);
        Quaternion localSwayRotation = originalRotation * rotationX * rotationY;

        // Calculate the desired rotation based on the final camera rotation
        Quaternion targetRotation = cameraTransform.rotation;

        // Combine sway with camera rotation
        Quaternion finalRotation = targetRotation * localSwayRotation;

        // Make the gun lag slightly behind the camera using Slerp
        transform.rotation = Quaternion.Slerp(transform.rotation, finalRotation, Time.deltaTime * lagSpeed);

        // Apply breathing effect
        breathTimer += Time.deltaTime * breathSpeed;
        // With breathSpeed 0.1 one full sine cycle takes about 63 seconds, moving the gun up and
        // down by at most breathAmount.
        float breathOffset = Mathf.Sin(breathTimer) * breathAmount;

        // Apply breathing effect to position
        transform.localPosition = originalPosition + new Vector3(0f, breathOffset, 0f);
    }
}
