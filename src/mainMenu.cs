/*
 * Controls the menu and pause state for the Mirror game. Start shows the main canvas through the
 * menu camera. Until a player camera is found, Update searches for one tagged MainCamera under the
 * local player's NetworkIdentity. Update also copies the sensitivity slider into its label and, on
 * Escape, returns to the menu with a rising camera. isPaused is the flag GrappleGun reads:
 * PlayGame clears it, and ShowMainMenu and AssignPlayerCamera set it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Mirror;

public class mainMenu : MonoBehaviour {
    public Button startButton;
    public Button quitButton;
    public Button settingsButton;
    public Button backButton;
    public Button joinButton;
    public Button createButton;
    public Button createGame;
    public Button joinGame;
    public Slider sensitivitySlider;
    public GameObject sensitivityText;
    public Canvas canvas;
    public Canvas playerUI;
    public Canvas settingsUI;
    public Canvas multiplayerUI;
    public bool isPaused = true;
    public Camera menuCamera;
    public Camera playerCamera;
    private Vector3 targetPosition;
    private float moveSpeed = 20f;
    private bool movingCamera = false;
    private bool cameraAssigned = false;

    /// <summary>
    /// Looks up the NetworkIdentity on this same object every time it is read.
    /// </summary>
    bool isLocalPlayer
    {
        get {
            return GetComponent<NetworkIdentity>().isLocalPlayer;
        }
    }

    public steamlobby steamlobby;
    /// <summary>
    /// Latch so the player camera is enabled only once after steamlobby reports joined.
    /// </summary>
    private bool joined;

    void Start() {
        createGame.gameObject.SetActive(false);
        joinGame.gameObject.SetActive(false);

        settingsUI.enabled = false;
        multiplayerUI.enabled = false;
        canvas.enabled = true;
        playerUI.enabled = false;

        // The start button goes through multiplayerChoose, which either opens the room choice or
        // starts play directly.
        startButton.onClick.AddListener(multiplayerChoose);
        quitButton.onClick.AddListener(QuitGame);
        settingsButton.onClick.AddListener(ShowSettingsMenu);
        backButton.onClick.AddListener(HideSettingsMenu);

        menuCamera.enabled = true;
        playerCamera.enabled = false;
        isPaused = true;
    }

    void Update() {
        if (!cameraAssigned) {
            AssignPlayerCamera();
        }

        if (steamlobby.joined && joined == false)
        {
            playerCamera.enabled = true;
            joined = true;
        }

        if (sensitivityText != null) {
            // F0 shows the slider value rounded to a whole number, e.g. 3.6 reads 4.
            sensitivityText.GetComponent<TextMeshProUGUI>().text = sensitivitySlider.value.ToString("F0");
        } else {
            Debug.LogWarning("sensitivityText is not assigned!");
        }

        // Escape acts only while playing; once paused, further presses are ignored.
        if (Input.GetKeyDown(KeyCode.Escape) && !isPaused) {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            ShowMainMenu(); 
        } 

        if (movingCamera) {
            menuCamera.transform.position = Vector3.MoveTowards(
                menuCamera.transform.position, 
                targetPosition, 
                moveSpeed * Time.deltaTime
            );


            // MoveTowards moves at most moveSpeed * deltaTime, e.g. 20 * 0.016 = 0.32 units a
            // frame, so the 20-unit climb takes about a second before the 0.1 threshold stops it.
            if (Vector3.Distance(menuCamera.transform.position, targetPosition) < 0.1f) {
                movingCamera = false;
            }
        }
    }

    public void AssignPlayerCamera() {
        if (!cameraAssigned)
        {
            GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
            for (int i = 0; i < cameras.Length; i++)
            {
                // GetComponentInParent also checks the camera's own object, so a camera nested
                // under a player object matches.
                NetworkIdentity networkIdentity = cameras[i].GetComponentInParent<NetworkIdentity>();

                if (networkIdentity != null && networkIdentity.isLocalPlayer)
                {
                    playerCamera = cameras[i].GetComponent<Camera>();
                    if (playerCamera != null)
                    {
                        Debug.Log("Player Camera Assigned");
                        playerCamera.enabled = true;
                        cameraAssigned = true;

                        // Finding the camera still leaves the game paused with the main canvas
                        // shown, so the player starts from the menu.
                        isPaused = true;
                        canvas.enabled = true;
                        multiplayerUI.enabled = false;
                        return;
                    } else {
                        Debug.LogError("No Camera component found on the camera object.");
                    }
                }
            }
        }
    }



    public void multiplayerChoose() {
        bool visible;
        bool isNetworkActive = NetworkManager.singleton.isNetworkActive;
        // With no network active, the multiplayer panel opens and the create and join buttons get
        // listeners; play does not start on this path.
        if (!isNetworkActive) {
            visible = true;
        
            multiplayerUI.enabled = true;
            canvas.enabled = false;
            


            createButton.onClick.AddListener(() => displayInputFields(true));
            joinButton.onClick.AddListener(() => displayInputFields(false));
            return;
        } else {
            visible = false;
        }

        // With networking already active, play starts at once; visible is false, so the cursor is
        // locked.
        PlayGame(visible);

    }

    void displayInputFields(bool create) {
        if (create) {
            joinGame.gameObject.SetActive(false);
            createGame.gameObject.SetActive(true);
        } else {
            createGame.gameObject.SetActive(false);
            joinGame.gameObject.SetActive(true);   
        }
    }

    public void PlayGame(bool visible)
    {
        canvas.enabled = false;
        playerUI.enabled = true;
        
        // false hides and locks the cursor for mouse look; true leaves it free for the UI.
        if (visible == false) {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

        } else {
            Cursor.visible = true; 
            Cursor.lockState = CursorLockMode.None; 
        }

        playerCamera.enabled = true;
        menuCamera.enabled = false;
        
        isPaused = false;

    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ShowMainMenu() {
        canvas.enabled = true;
        playerUI.enabled = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        playerCamera.enabled = false;
        menuCamera.enabled = true;

        isPaused = true;

        // The menu camera starts 2 units above the player camera and climbs to 22 units above it.
        menuCamera.transform.position = playerCamera.transform.position + Vector3.up * 2;
        targetPosition = menuCamera.transform.position + Vector3.up * 20;

        movingCamera = true;
    }

    public void ShowSettingsMenu() {
        settingsUI.enabled = true;
        canvas.enabled = false;
    }

    public void HideSettingsMenu() {
        settingsUI.enabled = false;
        canvas.enabled = true;
    }
}
