/*
 * Runs one player of a round under Mirror: the owning client reads PlayerControls, turns and moves
 * its own transform, and ray-casts from its camera to find the InteractableItem it aims at.
 * Everything that changes the game goes to the server as a Command. The server owns the SyncVars
 * and sets them through the Network* properties. The CanCollide and item hooks copy those values
 * into the collider and the held-item display, and on the server an item change is also reported
 * to the current Game. Every client adds the player to Room.GamePlayers when it starts and removes
 * it when it stops. Input exists only on the owner, created in OnStartAuthority, so Update and
 * FixedUpdate return early on every other copy and OnDestroy checks for null.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player in a round: owner input through PlayerControls, aiming by a ray from its camera, and
/// the synced state the games read (number, name, score, team, held item, movement locks).
/// </summary>
public class NetworkGamePlayer : NetworkBehaviour
{
    [Header("Inputs")]
    public PlayerControls playerControls;

    [Header("Camera")]
    public Camera playerCamera;
    /// <summary>
    /// Ray length in world units for FindAimedItem; items farther than this from the camera cannot
    /// be used, punched or named in displayText.
    /// </summary>
    [SerializeField] private float reach = 3f;

    [Header("UI")]
    [SerializeField] private TMP_Text topText;
    [SerializeField] private TMP_Text displayText;
    [SerializeField] private GameObject gameMenu;
    [SerializeField] private GameObject playerListPanel;
    [SerializeField] private TMP_Text playerListText;

    [Header("Parts")]
    [SerializeField] private ItemDisplay heldItemDisplay;
    [SerializeField] private GameObject thirdPersonModel;
    [SerializeField] private Collider playerCollider;
    [SerializeField] private NetworkAnimator networkAnimator;
    [SerializeField] private GroundItem groundItemPrefab;
    [SerializeField] private OnionGrenade onionGrenadePrefab;
    public EffectManager EM;

    [Header("Misc")]
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float throwForce = 5f;

    /// <summary>
    /// These start as UpdateSens(1) would set them. X is the negative of the sensitivity because
    /// HandleCameraRotation subtracts the yaw change, so the two signs cancel and moving the mouse
    /// right turns the player right.
    /// </summary>
    float sensitivityX = -1;
    float sensitivityY = 1;

    [SyncVar] public int PlayerNumber;
    /// <summary>
    /// Server code writes these Network* properties instead of the fields. Each one passes its own
    /// bit (1, 2, 4 and on up to 256, one per SyncVar) to Mirror's setter, so the change is marked
    /// for clients; for CanCollide and item the setter is also given the hook.
    /// </summary>
    public int NetworkPlayerNumber { get => PlayerNumber; set => GeneratedSyncVarSetter(value, ref PlayerNumber, 1UL, null); }

    [SyncVar] public string DisplayName;
    public string NetworkDisplayName { get => DisplayName; set => GeneratedSyncVarSetter(value, ref DisplayName, 2UL, null); }

    [SyncVar] public int Score;
    public int NetworkScore { get => Score; set => GeneratedSyncVarSetter(value, ref Score, 4UL, null); }

    [SyncVar] public int TeamNumber;
    public int NetworkTeamNumber { get => TeamNumber; set => GeneratedSyncVarSetter(value, ref TeamNumber, 8UL, null); }

    [SyncVar(hook = nameof(HandleCanCollideChange))] public bool CanCollide;
    public bool NetworkCanCollide { get => CanCollide; set => GeneratedSyncVarSetter(value, ref CanCollide, 16UL, HandleCanCollideChange); }

    [SyncVar] public bool CanMove;
    public bool NetworkCanMove { get => CanMove; set => GeneratedSyncVarSetter(value, ref CanMove, 32UL, null); }

    [SyncVar] public bool CanPunch = true;
    public bool NetworkCanPunch { get => CanPunch; set => GeneratedSyncVarSetter(value, ref CanPunch, 64UL, null); }

    /// <summary>
    /// 1 normally, -1 while drunk (inverted moves), 0 while stunned.
    /// </summary>
    [SyncVar] public int MoveDirection = 1;
    public int NetworkMoveDirection { get => MoveDirection; set => GeneratedSyncVarSetter(value, ref MoveDirection, 128UL, null); }

    [SyncVar(hook = nameof(HandleItemChange))] public Item item;
    public Item Networkitem { get => item; set => GeneratedSyncVarSetter(value, ref item, 256UL, HandleItemChange); }

    NetworkManagerMK room;
    private NetworkManagerMK Room
    {
        get
        {
            // Cached on first use. If NetworkManager.singleton is not a NetworkManagerMK, the cast
            // gives null, nothing is cached and every later access tries again.
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    private void Awake()
    {
        EM = GetComponent<EffectManager>();
    }

    public override void OnStartAuthority()
    {
        playerControls = new PlayerControls();
        // Saved rebinds are applied before the map is enabled and before the handlers are
        // attached.
        playerControls.LoadBindingOverridesFromJson(PlayerPrefs.GetString("Rebinds"));
        // A stored sensitivity of 0 counts as unset, as in Spectre.
        if (PlayerPrefs.GetFloat("Sensitivity") != 0)
        {
            UpdateSens(PlayerPrefs.GetFloat("Sensitivity"));
        }
        // Only the Player map is enabled; the Spectre map of the same controls stays off.
        playerControls.Player.Enable();
        playerControls.Player.Interact.performed += Interact;
        playerControls.Player.Fire.performed += Fire;
        playerControls.Player.DropItem.performed += DropItem;
        playerControls.Player.GameMenu.performed += PauseGame;
        // PlayerList shows the panel on press and hides it on release, so the list is visible only
        // while the key is held.
        playerControls.Player.PlayerList.performed += ShowPlayerList;
        playerControls.Player.PlayerList.canceled += HidePlayerList;

        // The cursor stays locked and hidden for mouse look until PauseGame frees it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public override void OnStartClient()
    {
        // The player survives scene loads and stays registered with Room.
        DontDestroyOnLoad(gameObject);
        // Added on every client, owned or not, so Room.GamePlayers lists every player that client
        // knows of; OnStopClient removes it again.
        Room.GamePlayers.Add(this);
        if (isOwned)
        {
            // Only the owner's camera is switched on and only its own third-person model hidden,
            // so the other players' models stay visible. The name is sent by Command because
            // DisplayName is a SyncVar set on the server.
            playerCamera.gameObject.SetActive(true);
            TurnThirdPersonOnOff(false);
            CmdSetDisplayName(NetworkManagerMK.DisplayName);
        }
    }

    public override void OnStopClient()
    {
        Room.GamePlayers.Remove(this);
    }

    public void OnDestroy()
    {
        // playerControls exists only on the owner, so every other copy skips this.
        if (playerControls != null)
            playerControls.Player.Disable();
    }

    private void Update()
    {
        if (!isOwned) { return; }
        HandleCameraRotation();
        InteractableItem aimed = FindAimedItem();
        // Set to empty when nothing is aimed at, so the prompt disappears as soon as the aim
        // leaves an item.
        displayText.text = aimed != null ? aimed.GetDisplayText(this) : "";
        if (playerListPanel.activeSelf)
        {
            // Rebuilt every frame while the panel is open, with one line per registered player; a
            // player named Red with 3 points gives the line "Red: 3".
            playerListText.text = string.Join("\n", Room.GamePlayers.Select(player => player.DisplayName + ": " + player.Score));
        }
    }

    private void FixedUpdate()
    {
        if (!isOwned) { return; }
        HandleMovement();
        // Holding Interact acts on the aimed item once per physics step, such as pouring.
        if (playerControls.Player.Interact.ReadValue<float>() == 1)
        {
            // The press also fires Interact once through the performed event, so a hold sends
            // CmdInteract once and then CmdHoldInteract every physics step, about 50 a second with
            // a 0.02 s step, for as long as the aim stays on an item.
            InteractableItem aimed = FindAimedItem();
            if (aimed != null)
                CmdHoldInteract(aimed);
        }
    }

    /// <summary>
    /// The interactable item hit by a ray from the camera within reach, or null.
    /// </summary>
    private InteractableItem FindAimedItem()
    {
        // GetComponentInParent lets a hit on a child collider resolve to the item above it. Only
        // the nearest collider in reach counts, so a wall or any other object in front gives null
        // rather than the item behind it.
        if (Physics.Raycast(playerCamera.transform.position, playerCamera.transform.forward, out RaycastHit hit, reach))
            return hit.collider.GetComponentInParent<InteractableItem>();
        return null;
    }

    void HandleMovement()
    {
        // CanMove gates only this owner-side movement; the server's SetPos still moves the player.
        if (!CanMove) { return; }
        // Translate works in local space, so input follows the facing set by yaw. For example,
        // full W with moveSpeed 5 and a 0.02 s step moves 0.1 units forward. MoveDirection -1
        // turns that into 0.1 units back, and 0 gives no movement.
        Vector2 input = playerControls.Player.Move.ReadValue<Vector2>() * MoveDirection;
        Vector3 movement = new Vector3(input.x, 0, input.y) * moveSpeed * Time.fixedDeltaTime;
        transform.Translate(movement);
    }

    void HandleCameraRotation()
    {
        // Look is the mouse delta of this frame, and the fixed step only scales it by a constant.
        // A 10-unit move at sensitivity 1 with a 0.02 s step turns 0.2 degrees.
        Vector2 input = playerControls.Player.Look.ReadValue<Vector2>();
        // Pitch turns the camera and stays within 90 degrees up or down, as in Spectre.
        float newUpDown = playerCamera.transform.localEulerAngles.x - (input.y * sensitivityY * Time.fixedDeltaTime);
        // localEulerAngles.x lies between 0 and 360: 0 to 90 looks down and 270 to 360 looks up.
        // Moving the mouse up lowers x. A result inside the band between 90 and 270 is pushed to
        // the nearer limit, split at 180, so 95 becomes 90 and 265 becomes 270.
        if (newUpDown < 270 && newUpDown > 90)
        {
            newUpDown = newUpDown < 180 ? 90 : 270;
        }
        playerCamera.transform.localEulerAngles = new Vector3(newUpDown, 0, 0);
        // Yaw turns the whole player.
        transform.eulerAngles -= new Vector3(0, input.x * sensitivityX * Time.fixedDeltaTime, 0);
    }

    public void Interact(InputAction.CallbackContext context)
    {
        InteractableItem aimed = FindAimedItem();
        if (aimed != null)
            CmdInteract(aimed);
    }

    public void Fire(InputAction.CallbackContext context)
    {
        // Both paths respect CanPunch. With an item aimed at, the server handles the punch through
        // PunchInteract; otherwise only the punch trigger is set on the NetworkAnimator.
        if (!CanPunch) { return; }
        InteractableItem aimed = FindAimedItem();
        if (aimed != null)
            CmdPunchInteract(aimed);
        else
            GetNetworkAnimator().SetTrigger("Punch");
    }

    public void DropItem(InputAction.CallbackContext context)
    {
        // Sent even with empty hands; the server then spawns nothing, because SrvThrowItemOnGround
        // returns on EMPTY.
        CmdDropItem();
    }

    public void PauseGame(InputAction.CallbackContext context)
    {
        gameMenu.SetActive(true);
        // Disables every map, which also cancels a held PlayerList and so hides the list. GameMenu
        // is disabled along with the rest, so Escape cannot unpause; only UnpauseGame turns the
        // input back on.
        playerControls.Disable();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void UnpauseGame()
    {
        gameMenu.SetActive(false);
        // Enables the whole asset, every map in it, not only Player.
        playerControls.Enable();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void ShowPlayerList(InputAction.CallbackContext context)
    {
        playerListPanel.SetActive(true);
    }

    public void HidePlayerList(InputAction.CallbackContext context)
    {
        playerListPanel.SetActive(false);
    }

    public void UpdateSens(float sens)
    {
        // A sensitivity s gives yaw -s and pitch s; s = 2 turns twice as fast as the defaults of
        // -1 and 1.
        sensitivityX = -1 * sens;
        sensitivityY = sens;
    }

    public void TurnThirdPersonOnOff(bool on)
    {
        thirdPersonModel.SetActive(on);
    }

    public NetworkAnimator GetNetworkAnimator()
    {
        return networkAnimator;
    }

    [ClientRpc]
    public void SetPos(Vector3 position)
    {
        // The server calls this and every connected client sets this player's position to the one
        // given.
        transform.position = position;
    }

    [ClientRpc]
    public void SetRotation(Quaternion rotation)
    {
        transform.rotation = rotation;
    }

    [ClientRpc]
    public void ChangeTopText(string text)
    {
        topText.text = text;
    }

    [Server]
    public void ClearItem()
    {
        // Assigning through the property marks item as changed, so clients receive the empty item
        // and their HandleItemChange clears the display.
        Networkitem = new Item(Item.ItemID.EMPTY);
    }

    /// <summary>
    /// The held item becomes a ground item in front of the player, launched forward when throwIt
    /// is true; the hands are emptied.
    /// </summary>
    [Server]
    public void SrvThrowItemOnGround(bool throwIt)
    {
        // Empty hands spawn nothing and leave the item unchanged.
        if (item.ID == Item.ItemID.EMPTY) { return; }
        GroundItem groundItem = Instantiate(groundItemPrefab);
        // The item is set before Spawn so it goes out with the spawn. The ground item appears one
        // unit in front of the camera, and the impulse is applied to the server's copy after
        // spawning.
        groundItem.Networkitem = item;
        groundItem.transform.position = playerCamera.transform.position + playerCamera.transform.forward;
        NetworkServer.Spawn(groundItem.gameObject);
        if (throwIt)
        {
            groundItem.GetComponent<Rigidbody>().AddForce(playerCamera.transform.forward * throwForce, ForceMode.Impulse);
        }
        // The hands are emptied only after the item has been copied to the ground item.
        ClearItem();
    }

    private void HandleItemChange(Item oldItem, Item newItem)
    {
        // Runs on each copy when item changes. Only the server goes on to tell the Game, and
        // nothing is told if no Game object is found.
        heldItemDisplay.SetItem(newItem);
        if (!isServer) { return; }
        Game game = FindObjectOfType<Game>();
        if (game != null)
        {
            game.PlayerItemSwitched(this, newItem);
        }
    }

    private void HandleCanCollideChange(bool oldCanCollide, bool newCanCollide)
    {
        // Switches the collider on each copy to match CanCollide.
        playerCollider.enabled = newCanCollide;
    }

    #region Networking

    [Command]
    public void CmdSetDisplayName(string newName)
    {
        // Runs on the server for the owning client's call; the new name then syncs to all clients.
        NetworkDisplayName = newName;
    }

    [Command]
    private void CmdInteract(InteractableItem target)
    {
        // The server acts on whichever item the owner's raycast found, passing this player as the
        // one acting.
        target.Interact(this);
    }

    [Command]
    private void CmdHoldInteract(InteractableItem target)
    {
        target.HoldInteract(this);
    }

    [Command]
    private void CmdPunchInteract(InteractableItem target)
    {
        target.PunchInteract(this);
    }

    /// <summary>
    /// An onion grenade is thrown live and remembers its thrower; anything else is thrown as a
    /// ground item.
    /// </summary>
    [Command]
    private void CmdDropItem()
    {
        // Anything but an onion grenade, including an empty hand, goes through
        // SrvThrowItemOnGround with a throw.
        if (item.ID != Item.ItemID.ONION_GRENADE)
        {
            SrvThrowItemOnGround(true);
            return;
        }
        OnionGrenade grenade = Instantiate(onionGrenadePrefab);
        grenade.transform.position = playerCamera.transform.position + playerCamera.transform.forward;
        // The grenade records the thrower's PlayerNumber, starts one unit ahead of the camera and
        // gets the same impulse as a thrown ground item.
        grenade.ThrownPlayerNumber = PlayerNumber;
        NetworkServer.Spawn(grenade.gameObject);
        grenade.GetComponent<Rigidbody>().AddForce(playerCamera.transform.forward * throwForce, ForceMode.Impulse);
        ClearItem();
    }

    #endregion
}
