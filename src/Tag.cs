using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using System.Linq;
using UnityEngine.SceneManagement;

public class Tag : NetworkBehaviour
{
    [SerializeField] public TMP_Text infectedTextElement; // text should show up on TAGGED instance only, both local and server
    private bool isEndGameRunning;
    [SerializeField] public Material infected;
    private bool gameStarting;
    [SerializeField] public Material Default;
    private bool tagRun;
    private bool delayRunning;
    [SyncVar] private bool immunity = true; // player immunity
    private bool gameRunning;
    [SyncVar] private List<NetworkIdentity> infectedPlayers = new List<NetworkIdentity>(); 
    public GameObject infectedTextObject;
    [SyncVar] private int infectedCount;
    /// <summary>
    /// -1 means there is no previous infected player to exclude.
    /// </summary>
    private int lastInfectedIndex = -1; // stores the index of the last infected player
    private List<NetworkIdentity> players = new List<NetworkIdentity>();
    /// <summary>
    /// Seconds to wait before a round begins.
    /// </summary>
    private float delay = 1f;

    // autojoin a player to the list of players (for matchmaking)
    public override void OnStartClient()
    {
        base.OnStartClient();
        NetworkIdentity playerIdentity = GetComponentInParent<NetworkIdentity>();

        if (playerIdentity != null && !players.Contains(playerIdentity))
        {
            Debug.Log("Player added to the list.");
            UpdatePlayerCount(true, playerIdentity);
        }
    }

    // autoremove a player from the list of tagplayers upon disconnecting
    public override void OnStopClient()
    {
        base.OnStopClient();
        NetworkIdentity playerIdentity = GetComponent<NetworkIdentity>();

        if (playerIdentity != null)
        {
            players.Remove(playerIdentity);
            Debug.Log("Player removed from the list.");
            UpdatePlayerCount(false, playerIdentity);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The scene needs an object tagged "InfectedText". Otherwise the lookup returns null and
        // the next line throws.
        infectedTextObject = GameObject.FindGameObjectWithTag("InfectedText");
        infectedTextElement = infectedTextObject.GetComponent<TMP_Text>();
    }

    void Update()
    {
        infectedText(); // determines who should see infected text
        // A round starts only with at least two ObjectStatus objects and none running or starting.
        if (!gameRunning && !gameStarting && FindObjectsOfType<ObjectStatus>().Length >= 2) 
        {
            Debug.Log("StartGame() should be triggered");
            // Every player's Tag runs on the host; only the host player's starts rounds, so one is infected.
            if (!isServer || !isLocalPlayer){
                    return;
            }
            // Set before StartGame so later frames do not trigger it again while the delay runs.
            gameStarting = true;
            StartGame();
        }

        if (!isServer)
        {
            return;
        }
        CheckForInfected();
        if (infectedCount == 0 && gameRunning && infectedCount != 0 && !isEndGameRunning)
        {
            if (!isServer)
            {
                    return;
            }
            EndGame();
        }
    }

    private IEnumerator DelayImmunity(float delaySecs){
        yield return new WaitForSeconds(delaySecs);
        immunity = false;
    }
    IEnumerator StartGameDelay()
    {
        // delayRunning stops a second countdown from overlapping the first.
        if (!isServer || delayRunning)
            yield break;
        delayRunning = true;

        Debug.Log("Starting game...");
        float startTime = Time.time;
        // Waits delay seconds: 1 for the first round, and 3 after EndGame has run.
        while (Time.time - startTime < delay)
        {
            float remainingTime = delay - (Time.time - startTime);
            Debug.Log("Remaining time: " + remainingTime);
            yield return null;
        }

        Debug.Log("StartGameDelay() completed, calling BeginGame()");

        BeginGame();
        delayRunning = false;
        // Players stay immune for 3 seconds after the round begins.
        StartCoroutine(DelayImmunity(3f));
    }

    void StartGame()
    {
        
        Debug.Log("StartGame() called");
        if (gameRunning)
            return;

        gameStarting = true;
        ResetAllPlayers();
        StartCoroutine(StartGameDelay());
    }

    [Command]
    void CheckForInfected()
    {
        // Check if all objects are tagged
        bool allTagged = FindObjectsOfType<ObjectStatus>().All(objectStatus => objectStatus.tagged);
        Debug.Log("All objects tagged: " + allTagged);

        // Iterate through players and manage the infected list
        foreach (var player in players)
        {
            ObjectStatus objectStatus = player.GetComponent<ObjectStatus>();
            if (objectStatus != null && objectStatus.tagged && !infectedPlayers.Contains(player))
            {
                infectedPlayers.Add(player); // update player count for infected objects
            }
        }

        // Synchronize the count of infected players
        infectedCount = infectedPlayers.Count;
        Debug.Log("Checked for infected players. Infected count: " + infectedCount);

        // End the game if all players are infected
        if (allTagged && infectedCount != 0 && isServer)
        {
            EndGame();
            gameRunning = false;
        }
    }

    // begin game
    void BeginGame()
    {
        if (!isServer || gameRunning)
            return;

        Debug.Log("BeginGame() called");

        // Get all players
        var players = FindObjectsOfType<ObjectStatus>();
        // The count is checked again after the delay because players may have left. Clearing
        // gameStarting lets Update retry.
        if (players.Length < 2)
        {
            Debug.LogWarning("Not enough players to start the game.");
            gameStarting = false;
            return;
        }

        gameRunning = true;
        infectedCount = 1; // Set a single infected player

        // Shuffle the players array
        System.Random rng = new System.Random();
        var shuffledPlayers = players.OrderBy(p => rng.Next()).ToList();
        // lastInfectedIndex is a position in the shuffled list, not a player, so whichever object
        // lands at that position this round is excluded. Example: with 3 players and index 1, the
        // second shuffled entry is dropped, leaving 2 candidates. At -1 nothing is excluded.
        var validPlayers = shuffledPlayers.Where(p => shuffledPlayers.IndexOf(p) != lastInfectedIndex).ToList(); // Exclude the last infected player

        // Ensure valid players exist
        if (validPlayers.Count == 0)
        {
            Debug.LogWarning("No valid players to infect. Selecting randomly.");
            validPlayers = new List<ObjectStatus>(shuffledPlayers); // Allow same index if necessary
        }

        // Randomly select a valid player to infect
        int randomIndex = UnityEngine.Random.Range(0, validPlayers.Count);
        ObjectStatus infectedPlayer = validPlayers[randomIndex];

        lastInfectedIndex = shuffledPlayers.IndexOf(infectedPlayer); // Store the infected player's index

        Debug.Log($"Selected infected player: {infectedPlayer.gameObject.name}");

        // Call the command to update the infected player
        updateInitialInfected(infectedPlayer.GetComponent<NetworkIdentity>());

        gameStarting = false;

        Debug.Log("Game started.");
    }

    [Command]
    void updateInitialInfected(NetworkIdentity infectedPlayer)
    {
        // Get the ObjectStatus component and update tagged status
        ObjectStatus infectedStatus = infectedPlayer.GetComponent<ObjectStatus>();
        // The player object must have a first child with a MeshRenderer. GetChild throws if there
        // is no child.
        GameObject infectedPlayerOBJ = infectedPlayer.gameObject.transform.GetChild(0).gameObject; // Assuming first child is the visual representation
        infectedStatus.tagged = true;

        // Update the material locally on the server
        infectedPlayerOBJ.GetComponent<MeshRenderer>().material = infected;

        // Inform all clients to update their local materials
        updateInfected(infectedStatus.tagged, infectedPlayer);

        // Log the update
        Debug.Log("Initial infected player updated.");
        Debug.Log(infectedPlayers);
    }

    [Command(requiresAuthority=false)]
    void UpdatePlayerCount(bool up, NetworkIdentity player)
    {
        // Manage the players locally on the server
        if (up)
        {
            // Every client sends this for every player object, so each is added once.
            if (!players.Contains(player))
            {
                players.Add(player);
            }
        }
        else
        {
            players.Remove(player);
        }

        // Synchronize the players list across all clients
        UpdatePlayerCountRPC(players.ToArray());
    }

    [ClientRpc]
    void UpdatePlayerCountRPC(NetworkIdentity[] updatedPlayers)
    {
        // Update the players list on all clients
        players.Clear();
        players.AddRange(updatedPlayers);

        // Log for confirmation
        Debug.Log("Player list updated. Current players: " + players.Count);
    }


    // client RPC to update visual effect of being infected for the respective player
    [ClientRpc]
    void updateInfected(bool tagged, NetworkIdentity infectedPlayerOBJ)
    {
        if (tagged)
        {
            GameObject infectedPlayerObjChild = infectedPlayerOBJ.gameObject.transform.GetChild(0).gameObject;

            Debug.Log("Player tagged!");
            infectedPlayerObjChild.GetComponent<MeshRenderer>().material = infected;
        }
    }


    void infectedText()
    {
        if (isLocalPlayer)
        {
            // Re-evaluated every frame, so the text follows the local player's tagged flag.
            if(this.gameObject.GetComponentInParent<ObjectStatus>().tagged)
            {
                infectedTextElement.gameObject.SetActive(true);
            }
            else
            {
                infectedTextElement.gameObject.SetActive(false);
            }
        }
    }

    // tagging player logic
    void OnCollisionEnter(Collision collision)
    {
        // Only the local player's collisions drive tagging, so each contact sends at most one
        // command.
        if(!isLocalPlayer)
            return;

        NetworkIdentity player = GetComponentInParent<NetworkIdentity>();
        ObjectStatus playerStatus = player.GetComponent<ObjectStatus>();

        if(player == null)
        {
            Debug.Log("player null");
        }

        if(playerStatus == null)
        {
            Debug.Log("playerStatus null");
        }

        if(playerStatus != null)
        {
            Debug.Log("playerStatus found: " + playerStatus);
            Debug.Log("Tagged: " + playerStatus.tagged);
        }

        if(player != null)
        {
            Debug.Log("player found: " + player);
        }

        // tagRun allows one tag per contact. It is cleared in OnCollisionExit, so the same touch
        // cannot tag repeatedly. Only a tagged local player can tag.
        if (collision.gameObject.CompareTag("Player") && !tagRun)
        {
            if(playerStatus.tagged){
                Debug.Log("Tagged player: " + collision.gameObject.name);
                // The collider may sit on a child, so the NetworkIdentity is taken from the root
                // object.
                NetworkIdentity parentIdentity = collision.transform.root.GetComponent<NetworkIdentity>();

                if (parentIdentity != null)
                {
                    TagPlayer(parentIdentity);
                }
                tagRun = true;
            }
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if(!isLocalPlayer)
            return;

        if (collision.gameObject.CompareTag("Player"))
        {
            tagRun = false;
        }
    }

    [Command(requiresAuthority=false)]
    void TagPlayer(NetworkIdentity parentIdentity)
    {
        // Get the ObjectStatus component on the server
        var status = parentIdentity.GetComponent<ObjectStatus>();
        // Already-tagged players are ignored so infectedCount is raised once per player.
        if (status != null && !status.tagged)
        {
            status.tagged = true;
            infectedCount += 1;
            Debug.Log("infected count + 1 (tagplayer)");
            RpcTagPlayer(parentIdentity);
            infectedPlayers.Add(parentIdentity);
            // Pushes the server's count so every client ends up holding the same value, whatever
            // its own RPC increments produced.
            UpdateInfectedCount(infectedCount);
        }
    }

    [ClientRpc]
    void UpdateInfectedCount(int count)
    {
        infectedCount = count;
        Debug.Log("Infected count updated: " + infectedCount);
    }

    [ClientRpc]
    void RpcTagPlayer(NetworkIdentity parentIdentity)
    {
        // Unity's bool check also treats a destroyed object as missing.
        if (!parentIdentity)
            return;

        var status = parentIdentity.GetComponent<ObjectStatus>();
        // Where tagged is already true, such as on the host after TagPlayer set it, the count and
        // list are not raised a second time.
        if(status.tagged == false){
            parentIdentity.gameObject.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = infected;
            status.tagged = true;
            infectedCount += 1; // update player count for infected objects
            Debug.Log("infected count + 1 (rpctagplayer)");
            infectedPlayers.Add(parentIdentity);
            Debug.Log(infectedPlayers);
        }
    }

    void EndGame()
    {
        if(!isServer)
            return;

        isEndGameRunning = true;
        
        gameRunning = false;
        infectedCount = 0;
        // Clients are told 0 explicitly because infectedCount is also changed by RPCs.
        UpdateInfectedCount(0);
        Debug.Log("infected count = 0 (endgame)");
        // Rounds after the first wait 3 seconds before starting.
        delay = 3f;
        Debug.Log("Ending game...");

        ResetAllPlayers(); // Reset all players to Default material

        immunity = true; // Enable immunity again
    }

    void ResetAllPlayers()
    {
        if(!isServer)
            return;

        UpdatePlayerCountRPC(players.ToArray());

        infectedPlayers.Clear();
        infectedCount = 0; // Reset infected count indicating that there are NO infected players

        lastInfectedIndex = -1;

        ObjectStatus[] allPlayers = FindObjectsOfType<ObjectStatus>();

        // Untagging happens only when everyone is tagged and no round is running, so a reset
        // cannot clear a round in progress.
        if (allPlayers.All(objectStatus => objectStatus.tagged) && !gameRunning){
            foreach (var player in allPlayers)
            {
                player.tagged = false;
            }
        }

        // Every listed player gets the default material and is untagged on each client, the host
        // included.
        RpcResetAllPlayers(players.ToArray());
    }

    [ClientRpc]
    void RpcResetAllPlayers(NetworkIdentity[] updatedPlayers)
    {
        // Update the players list on all clients
        players.Clear();
        players.AddRange(updatedPlayers);

        // Ensure all active players are reset
        foreach (var player in players)
        {
            ResetPlayerOnClient(player);
        }

        ObjectStatus[] allPlayers = FindObjectsOfType<ObjectStatus>();
        if (allPlayers.All(objectStatus => objectStatus.tagged) && !gameRunning)
        {
            foreach (var player in allPlayers)
            {
                player.tagged = false;
            }
        }

        Debug.Log("(Client) All players reset.");
    }

    void ResetPlayerOnClient(NetworkIdentity player)
    {
        // Get the ObjectStatus and reset tagged status
        ObjectStatus status = player.GetComponent<ObjectStatus>();
        if (status != null)
        {
            status.tagged = false;
        }

        // Reset the material to default
        GameObject playerObj = player.gameObject.transform.GetChild(0).gameObject;
        if (playerObj != null)
        {
            playerObj.GetComponent<MeshRenderer>().material = Default;
        }
    }
}
