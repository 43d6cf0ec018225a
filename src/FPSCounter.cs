using UnityEngine;
using TMPro;

public class FPSCounter : MonoBehaviour
{
    [Tooltip("Reference to the TextMeshPro component that will display the FPS")]
    public TMP_Text fpsText;
    
    [Tooltip("How frequently to update the FPS display")]
    public float updateInterval = 0.5f;
    
    [Tooltip("Format string for the FPS display")]
    public string displayFormat = "{0} FPS";
    
    private float accumulatedFps = 0.0f;
    private int framesAccumulated = 0;
    private float timeLeft;

    void Start()
    {
        timeLeft = updateInterval;
        
        if (fpsText == null)
        {
            Debug.LogError("FPS Counter: No TextMeshPro component assigned!");
            enabled = false;
        }
    }

    void Update()
    {
        timeLeft -= Time.unscaledDeltaTime;
        // Sums the per-frame rate, 1 / unscaledDeltaTime scaled by timeScale, so the result is a
        // mean of frame rates, and reads 0 when the game is paused with timeScale 0.
        accumulatedFps += Time.timeScale / Time.unscaledDeltaTime;
        framesAccumulated++;
        
        if (timeLeft <= 0.0f)
        {
            // Averaged over roughly updateInterval seconds; three frames at 0.02, 0.02 and 0.04 s
            // give (50 + 50 + 25) / 3, about 42.
            float avgFps = accumulatedFps / framesAccumulated;
            
            // Update the FPS text
            fpsText.text = string.Format(displayFormat, Mathf.RoundToInt(avgFps));
            
            timeLeft = updateInterval;
            accumulatedFps = 0.0f;
            framesAccumulated = 0;
        }
    }
}
