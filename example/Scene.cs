/*
 * Builds the whole game scene and its prefabs in code. Load resets the engine, stores Build under
 * "gameScene" in SceneManager.scenes, and runs it. Build names two layers first, because Box and
 * the LayerMask.GetMask calls in MirrorPlayer look layers up by name. It then lays out the map,
 * cameras, network objects and menus, wiring each component's fields to the objects it needs.
 * MirrorPlayer and PhotonPlayer make the two player prefabs that NetworkManager and PhotonNetwork
 * clone, and every build shares the two static materials.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Mirror;
using Photon.Pun;

/// <summary>
/// Builds "gameScene" and the prefabs in code, as the Unity editor would hold them: the parkour map,
/// the menus, the network objects, the Mirror player and the Photon player with its gun.
/// </summary>
public static class Scene
{
    public static readonly Material infected = new Material(Shader.Find("Standard")) { name = "infected", color = Color.red };
    public static readonly Material Default = new Material(Shader.Find("Standard")) { name = "Default" };

    /// <summary>A fresh engine with gameScene registered and built.</summary>
    public static void Load()
    {
        Engine.Reset();
        SceneManager.scenes["gameScene"] = Build;
        Build();
    }

    /// <summary>
    /// SetParent with worldPositionStays false, followed by localPosition, makes position relative
    /// to the parent; with a null parent it is a world position.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 position = default, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Every box gets a BoxCollider and the shared Default material; the layer is looked up by
    /// name, so Build must name the layers first.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 scale, string tag = "Untagged", string layer = "Default", Transform parent = null)
    {
        GameObject go = Make(name, parent, position, tag);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.localScale = scale;
        go.AddComponent<BoxCollider>();
        go.AddComponent<MeshRenderer>().material = Default;
        return go;
    }

    /// <summary>
    /// Makes an object at the parent's origin holding one new component of type T, which the caller
    /// then configures.
    /// </summary>
    static T Ui<T>(string name, Transform parent, string tag = "Untagged") where T : Component, new() => Make(name, parent, default, tag).AddComponent<T>();

    static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick = null)
    {
        Button button = Ui<Button>(name, parent);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static AudioSource Sound(string name, Transform parent)
    {
        AudioSource source = Ui<AudioSource>(name, parent);
        // Creates a one-second mono clip: 44100 samples at 44100 Hz, not streamed.
        source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
        return source;
    }

    public static void Build()
    {
        // Layers 6 and 7 are named before any Box or GetMask call asks for "grapple" or "wall".
        LayerMask.names[6] = "grapple";
        LayerMask.names[7] = "wall";

        // The map.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200), "Ground");
        Box("Platform", new Vector3(15, 1, -10), new Vector3(6, 2, 6), "Platform");
        // Euler(-15, 0, 0) tilts the ramp about x so that its +z end rises.
        Box("Ramp", new Vector3(-20, 2, 10), new Vector3(6, 1, 20), "Ramp").transform.rotation = Quaternion.Euler(-15, 0, 0);
        Box("BouncySquare", new Vector3(-8, 0.25f, -8), new Vector3(4, 0.5f, 4), "bouncySquare");
        // The wall is on the wall layer, the mask that wallRunning.whatIsWall gets in
        // MirrorPlayer, so the wall-run side raycasts can hit it.
        Box("Wall", new Vector3(6, 5, 15), new Vector3(1, 10, 30), "Untagged", "wall");
        // GrappleTarget and GrappleAnchor sit on the grapple layer, the mask both grapples raycast
        // against.
        Box("GrappleTarget", new Vector3(0, 3, 30), new Vector3(4, 4, 1), "Untagged", "grapple");
        Box("GrappleAnchor", new Vector3(0, 20, 15), new Vector3(6, 1, 6), "Untagged", "grapple");
        Box("Decoration", new Vector3(0, 1, -15), new Vector3(2, 2, 2)).AddComponent<removeCollider>();
        Ui<ParticleSystem>("LandingParticles", null, "landingParticles");
        Ui<ParticleSystem>("BouncyParticles", null, "bouncyParticles");

        // Both this camera and the player's camera carry the MainCamera tag; the player's camera
        // starts disabled.
        Camera menuCamera = Ui<Camera>("MenuCamera", null, "MainCamera");
        menuCamera.transform.position = new Vector3(0, 10, -20);
        // The spare camera is disabled and is given to mainMenu as playerCamera below.
        Camera spareCamera = Ui<Camera>("SpareCamera", null);
        spareCamera.enabled = false;

        // The network objects.
        GameObject network = Make("NetworkManager");
        // NetworkManager's Awake sets NetworkManager.singleton, the object that HostLobby and
        // Program's join and leave commands call through.
        NetworkManager manager = network.AddComponent<NetworkManager>();
        steamlobby lobby = network.AddComponent<steamlobby>();
        network.AddComponent<SteamManager>();
        // StartHost spawns this prefab at the root's own position, the origin, with the body 1.5
        // above it.
        manager.playerPrefab = MirrorPlayer();

        gameManager rooms = Make("GameManager").AddComponent<gameManager>();
        // The same Photon prefab object is both registered by name and handed to the spawner.
        PhotonNetwork.prefabs["playerPrefab"] = PhotonPlayer();
        PlayerSpawner spawner = Make("PlayerSpawner").AddComponent<PlayerSpawner>();
        spawner.playerPrefab = PhotonNetwork.prefabs["playerPrefab"];
        // The point is local to the spawner, which sits at the origin, so it lies at (0, 2, -5) in
        // the world.
        spawner.spawnPoint = Make("SpawnPoint", spawner.transform, new Vector3(0, 2, -5)).transform;

        // The menus.
        mainMenu menu = Make("MainMenu").AddComponent<mainMenu>();
        menu.menuCamera = menuCamera;
        menu.playerCamera = spareCamera;
        menu.steamlobby = lobby;

        menu.canvas = Ui<Canvas>("MainCanvas", null);
        menu.startButton = Button("StartButton", menu.canvas.transform);
        menu.settingsButton = Button("SettingsButton", menu.canvas.transform);
        menu.quitButton = Button("QuitButton", menu.canvas.transform);
        // HostButton calls steamlobby.HostLobby directly, so hosting from it needs
        // SteamManager.Initialized.
        Button("HostButton", menu.canvas.transform, lobby.HostLobby);

        menu.settingsUI = Ui<Canvas>("SettingsCanvas", null);
        Transform settings = menu.settingsUI.transform;
        menu.backButton = Button("BackButton", settings);
        menu.sensitivitySlider = Ui<Slider>("SensitivitySlider", settings, "sensitivitySlider");
        menu.sensitivitySlider.minValue = 1;
        menu.sensitivitySlider.maxValue = 100;
        menu.sensitivitySlider.value = 20;
        menu.sensitivityText = Ui<TextMeshProUGUI>("SensitivityText", settings).gameObject;
        // The three colour fields are children of the settings canvas, siblings of ColorSettings
        // rather than its children.
        ColorSetting colors = Make("ColorSettings", settings).AddComponent<ColorSetting>();
        colors.settingsR = Ui<TMP_InputField>("ColorR", settings);
        colors.settingsG = Ui<TMP_InputField>("ColorG", settings);
        colors.settingsB = Ui<TMP_InputField>("ColorB", settings);

        menu.multiplayerUI = Ui<Canvas>("MultiplayerCanvas", null);
        Transform multiplayer = menu.multiplayerUI.transform;
        menu.createButton = Button("CreateButton", multiplayer);
        menu.joinButton = Button("JoinButton", multiplayer);
        // Each room input field is a child of its room button, so it hides with that button.
        menu.createGame = Button("CreateGame", multiplayer, rooms.CreateRoom);
        rooms.input_Create = Ui<TMP_InputField>("CreateField", menu.createGame.transform);
        menu.joinGame = Button("JoinGame", multiplayer, rooms.JoinRoom);
        rooms.input_Join = Ui<TMP_InputField>("JoinField", menu.joinGame.transform);
        Button("RandomRoomButton", multiplayer, rooms.JoinRandomRoom);

        menu.playerUI = Ui<Canvas>("PlayerUI", null);
        FPSCounter fps = Make("FPSText", menu.playerUI.transform).AddComponent<FPSCounter>();
        fps.fpsText = fps.gameObject.AddComponent<TextMeshProUGUI>();
        Ui<TextMeshProUGUI>("InfectedText", menu.playerUI.transform, "InfectedText").text = "INFECTED";
    }

    /// <summary>The Mirror player: a root with the network identity, its body as child 0.</summary>
    static GameObject MirrorPlayer()
    {
        // The root holds NetworkIdentity; NetworkBehaviours on the body find it with
        // GetComponentInParent, which is how isLocalPlayer works for them.
        GameObject root = Engine.MarkPrefab(Make("NetworkPlayer"));
        root.AddComponent<NetworkIdentity>();
        ObjectStatus status = root.AddComponent<ObjectStatus>();

        // With the prefab spawned at the origin, the body centre is at y 1.5 and its 2-high
        // collider spans 0.5 to 2.5, half a unit above the ground's top face at y 0.
        GameObject body = Make("Player", root.transform, new Vector3(0, 1.5f, 0), "Player");
        Rigidbody rb = body.AddComponent<Rigidbody>();
        body.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        body.AddComponent<MeshRenderer>().material = Default;
        body.AddComponent<NetworkTransformReliable>();
        movement move = body.AddComponent<movement>();
        body.AddComponent<wallRunning>().whatIsWall = LayerMask.GetMask("wall");
        // The colour component points at the root's ObjectStatus, not at a component on the body.
        body.AddComponent<PlayerColor>().tagged = status;
        Tag tag = body.AddComponent<Tag>();
        tag.infected = infected;
        tag.Default = Default;
        GrappleGun gun = body.AddComponent<GrappleGun>();
        swingGrapple swing = body.AddComponent<swingGrapple>();
        GrapplingRope rope = body.AddComponent<GrapplingRope>();
        NameTag nameTag = body.AddComponent<NameTag>();

        // The eye point is 0.7 above the body centre; the camera starts disabled, so the menu
        // camera renders until something enables it.
        Camera camera = Ui<Camera>("Camera", body.transform, "MainCamera");
        camera.transform.localPosition = new Vector3(0, 0.7f, 0);
        camera.enabled = false;
        camera.gameObject.AddComponent<AudioListener>();
        Transform holder = Make("weaponHolder", camera.transform, new Vector3(0.3f, -0.3f, 0.5f)).transform;
        GameObject gunModel = Make("GrappleGun", holder);
        gunModel.AddComponent<GrappleGunMotion>();
        // cameraTransform is non-public, so it is set by reflection; if the field is renamed,
        // GetField returns null and this line throws NullReferenceException.
        typeof(GrappleGunMotion).GetField("cameraTransform", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(gunModel.GetComponent<GrappleGunMotion>(), camera.transform);
        // One tip, 0.4 ahead of the gun model, is shared by both grapples.
        Transform tip = Make("GrappleTip", gunModel.transform, new Vector3(0, 0, 0.4f)).transform;

        gun.player = body.transform;
        gun.lineRenderer = Ui<LineRenderer>("GunLine", gunModel.transform);
        gun.grappleLayer = LayerMask.GetMask("grapple");
        gun.grappleTip = tip;
        gun.grappleSound = Sound("GrappleSound", gunModel.transform);
        gun.playerCamera = camera;
        gun.playerCameraTransform = camera.transform;
        gun.predictionSphereCastRadius = 1f;
        gun.predictionPoint = Make("PredictionPoint", body.transform).transform;
        // The two grapples on the body reference each other: swingGrapple finds GrappleGun with
        // GetComponent in Start, and here the gun is given the swing.
        gun.swingGrapple = swing;

        swing.gunTip = tip;
        swing.cam = camera.transform;
        // The swing uses the same grapple-layer mask as the gun, so both aim at the same targets.
        swing.grappleLayer = LayerMask.GetMask("grapple");

        // The rope draws with its own LineRenderer, separate from GunLine.
        rope.lineRenderer = Ui<LineRenderer>("RopeLine", gunModel.transform);
        rope.grappleGun = gun;
        rope.swingGrappleGun = swing;
        rope.quality = 20;
        rope.damper = 14;
        rope.strength = 800;
        rope.velocity = 15;
        rope.waveCount = 3;
        rope.waveHeight = 1;
        // Keys (0,0), (0.5,1) and (1,0) give 0 at both ends and 1 at the midpoint.
        rope.affectCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));

        nameTag.textMeshPro = Ui<TextMeshPro>("NameText", body.transform);
        nameTag.textMeshPro.transform.localPosition = new Vector3(0, 1.5f, 0);

        move.playerCamera = camera;
        move.isGrappling = gun;
        move.swingGrapple = swing;
        move.wallRunSpeed = 15;
        // The particles, eyes and sounds are children of the body, so they move with it.
        move.fastParticles = Ui<ParticleSystem>("FastParticles", body.transform);
        move.EyeLeft = Make("EyeLeft", body.transform, new Vector3(-0.2f, 0.6f, 0.5f)).AddComponent<MeshRenderer>();
        move.EyeRight = Make("EyeRight", body.transform, new Vector3(0.2f, 0.6f, 0.5f)).AddComponent<MeshRenderer>();
        Transform sounds = Make("Sounds", body.transform).transform;
        move.walkingSound = Sound("Walking", sounds);
        move.jumpingSound = Sound("Jumping", sounds);
        move.slidingSound = Sound("Sliding", sounds);
        move.fallingSound = Sound("Falling", sounds);
        move.landingSound = Sound("Landing", sounds);
        move.bonesCrunchingSound = Sound("BonesCrunching", sounds);
        move.music = Sound("Music", sounds);
        return root;
    }

    /// <summary>The Photon player, with its camera, and the gun it spawns on the camera.</summary>
    static GameObject PhotonPlayer()
    {
        // The gun prefab is registered under its own name, "grappleGun", because
        // PhotonNetwork.Instantiate looks prefabs up in that dictionary by name.
        GameObject gun = Engine.MarkPrefab(Make("grappleGun"));
        gun.AddComponent<PhotonView>();
        gun.AddComponent<MeshRenderer>().material = Default;
        PhotonNetwork.prefabs[gun.name] = gun;

        // The player prefab is registered as "playerPrefab" by Build, not here.
        GameObject root = Engine.MarkPrefab(Make("playerPrefab"));
        root.AddComponent<PhotonView>();
        root.AddComponent<PlayerSetup>();
        GrappleGunManager manager = root.AddComponent<GrappleGunManager>();
        // Unlike the Mirror player's camera, this one stays enabled, at eye height 1.6 above the
        // root.
        Camera camera = Ui<Camera>("Camera", root.transform);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        camera.gameObject.AddComponent<AudioListener>();
        manager.grappleGunPrefab = gun;
        manager.cameraTransform = camera.transform;
        return root;
    }
}
