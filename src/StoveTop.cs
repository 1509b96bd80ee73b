using DG.Tweening;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Stove whose cooking, fire and item swaps are decided on the server. Clients receive the results
/// through SyncVars and RPCs.
/// </summary>
public class StoveTop : InteractableItem
{
    [SerializeField]
    private ItemDisplay itemDisplay = null;

    /// <summary>
    /// The hook body is a ServerCallback, so it only does work where a server is active. It
    /// forwards the visible change to clients itself.
    /// </summary>
    [SyncVar(hook = nameof(ServerHandleFireChange))]
    public bool IsOnFire = false;
    public bool NetworkIsOnFire { get => IsOnFire; set => GeneratedSyncVarSetter(value, ref IsOnFire, 1UL, ServerHandleFireChange); }

    [SerializeField]
    private GameObject firePS = null;

    [SerializeField]
    private GroundItem groundItemPrefab = null;

    [SerializeField]
    private GameObject flipText = null;

    [SerializeField]
    private AudioSource startSizzle = null;

    [SerializeField]
    private AudioSource continueSizzle = null;

    [SerializeField]
    private AudioSource sizzleFail = null;

    // The starting postion of the item when it is taken off the stove
    private Vector3 itemDisStartLoc = new Vector3(0, 0, 0);
    // The starting rotation of the itemDisplay when it is taken off the stove
    private Quaternion itemDisStartRot;

    // If a fire occurs, the fireTime will be set to a higher number. 
    // It decreases on the fixed update
    // When the fire time reaches 0, then the fire goes out and the item is destroyed.
    private float baseFireTime = 10f;
    /// <summary>
    /// Reset to baseFireTime whenever a fire starts, which gives roughly 10 seconds of burning.
    /// </summary>
    private float fireTime = 10f;

    // The amount of score to add to the score board
    private float ScoreToAdd = 0f;

    [SyncVar(hook = nameof(HandleItemChange))]
    public Item item;
    public Item Networkitem { get => item; set => GeneratedSyncVarSetter(value, ref item, 2UL, HandleItemChange); }



    [SyncVar]
    [SerializeField]
    public int playerOwnerNumber;

    private NetworkManagerMK room;
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null)
            {
                return room;
            }
            // Cached after the first lookup. The cast yields null if the singleton is a different
            // manager type.
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    private Game game;

    private void Awake()
    {
        Networkitem = new Item(Item.ItemID.EMPTY);
        itemDisplay.SetItem(item);
        itemDisStartLoc = itemDisplay.transform.position;
        itemDisStartRot = itemDisplay.transform.rotation;
        game = FindObjectOfType<Game>();
    }

    [ServerCallback]
    private void FixedUpdate()
    {

        // Count down the fire and put it out when the time is up
        if (IsOnFire)
        {
            // When the countdown ends, setting IsOnFire to false runs the hook, which turns the
            // fire effect off on clients.
            if (fireTime > 0)
            {
                fireTime -= Time.fixedDeltaTime;
            }
            else
            {
                NetworkIsOnFire = false;
            }
        }


        // The early returns run in this order: items that are not cookable, then a missing owner,
        // then an item that is waiting to be flipped.
        if (!item.GetData().IsCookableFromStove)
        {
            return;
        }

        // If the player controller has left the game - CHECK FIRST
        if (Room.FindPlayer(playerOwnerNumber) == null)
        {
            return;
        }

        // Stove is OFF
        if (item.TimeToFlip <= 0f)
        {
            return;



        }



        // STOVE IS TURNED ON - CONTINUE BELOW

        item.TimeToCook -= Time.fixedDeltaTime;
        item.TimeToFlip -= Time.fixedDeltaTime;

        // Changing item's fields is not an assignment to the SyncVar, so the new cook time is
        // pushed with an RPC.
        updateTime(item.TimeToCook);



        // Increase score
        ScoreToAdd += Time.fixedDeltaTime;
        // Sends one COOKING event per second of cooking. For example, 50 fixed steps of 0.02 s add
        // up to 1.
        if (ScoreToAdd >= 1f)
        {
            game.UpdateGame(new StoveEvent(item, playerOwnerNumber, StoveEvent.Type.COOKING));
            ScoreToAdd = 0;
        }






        if (item.TimeToCook <= 0f)
        {
            // Assigning a new item resyncs it and updates the display through HandleItemChange.
            Networkitem = item.UpgradeToNextItem();

            game.UpdateGame(new StoveEvent(item, playerOwnerNumber, StoveEvent.Type.COOKED));
            StartSizzleProblem();
        }

        if (item.TimeToFlip <= 0f)
        {
            SetFlipText(true);

            game.UpdateGame(new StoveEvent(item, playerOwnerNumber, StoveEvent.Type.NEEDFLIP));
            StartSizzleProblem();
        }
    }

    [ClientRpc]
    private void updateTime(float time)
    {
        item.TimeToCook = time;
    }

    [Server]
    public void SetItem(Item newItem)
    {
        Networkitem = newItem;
    }

    private void HandleItemChange(Item oldItem, Item newItem)
    {
        // Change the displayed item to the current item, because he highest authority is the server.
        itemDisplay.SetItem(newItem);
    }

    private void throwOutItem()
    {



        if (item.ID == Item.ItemID.EMPTY)
        {
            return;
        }

        // The item is set before Spawn, so the spawned object carries it to the clients.
        GroundItem burntItem = Instantiate<GroundItem>(groundItemPrefab);
        burntItem.Networkitem = item;
        burntItem.transform.position = transform.position + transform.forward * 1.0f;
        Networkitem = new Item(Item.ItemID.EMPTY);
        NetworkServer.Spawn(burntItem.gameObject);
        Rigidbody rb = burntItem.gameObject.GetComponent<Rigidbody>();
        // Throw the item slightly
        rb.AddForce((new Vector3(
                 UnityEngine.Random.Range(-15, 15),
                 UnityEngine.Random.Range(-15, 15),
                 UnityEngine.Random.Range(-15, 15))).normalized +
                 (transform.forward * 2f), ForceMode.Impulse);
        rb.AddTorque(new Vector3(1f, 1f, 1f), ForceMode.Impulse);
        game.UpdateGame(new StoveEvent(burntItem.item, playerOwnerNumber, StoveEvent.Type.Exit));

    }

    [ServerCallback]
    private void ServerHandleFireChange(bool oldOnFire, bool newOnFire)
    {

        if (newOnFire == false)
        {
            ClientHandleFireChange(newOnFire);
            return;
        }

        // If the fire has to be trun on
        fireTime = baseFireTime;
        // The timer is reset before the item is thrown out, so the new fire always lasts the full
        // baseFireTime.
        throwOutItem();

        ClientHandleFireChange(newOnFire);

        StopAllSizzle();
    }

    [ClientRpc]
    private void ClientHandleFireChange(bool onFire)
    {
        if (onFire == false)
        {
            firePS.SetActive(false);
            return;
        }


        firePS.SetActive(true);
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {

        // Spatula interation (Flipping over), only for items that can be cooked on the stove
        if (item.GetData().IsCookableFromStove && interactingPlayer.item.ID == Item.ItemID.SPATULA)
        {
            FlipItem();
            return;
        }

        // The items that go onto and come off of the stove
        Item enteringItem = new Item(Item.ItemID.EMPTY);
        Item exitingItem = new Item(Item.ItemID.EMPTY);

        // Fire starter
        if (interactingPlayer.item.ID == Item.ItemID.GREASE_BOTTLE)
        {
            NetworkIsOnFire = true;
            fireTime = baseFireTime;
            interactingPlayer.ClearItem();
        }
        else
        {
            // Return because a fire is happening
            if (IsOnFire)
            {
                return;
            }

            // Stove is empty and player is holding something
            if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
            {
                SetItem(interactingPlayer.item);
                enteringItem = interactingPlayer.item;

                interactingPlayer.ClearItem();
            }
            // Stove has item and player is holding something
            else if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
            {
                // Swap: the player's item goes onto the stove, and the stove's item goes into the
                // player's hand.
                Item playerItem = interactingPlayer.item;

                interactingPlayer.Networkitem = item;
                Networkitem = playerItem;

                exitingItem = interactingPlayer.item;
                enteringItem = playerItem;
            }
            // Stove has item and player is not holding anything
            else if (interactingPlayer.item.ID == Item.ItemID.EMPTY)
            {
                // Player picks up item from stove
                interactingPlayer.Networkitem = item;
                exitingItem = item;

                Networkitem = new Item(Item.ItemID.EMPTY);
            }
        }

        // The flip prompt stays on only if the newly placed item is cookable and already needs a
        // flip. Any other interaction clears it.
        SetFlipText(enteringItem.GetData().IsCookableFromStove && enteringItem.TimeToFlip <= 0f);
        StopAllSizzle();

        if (enteringItem.GetData().IsCookableFromStove && Room.FindPlayer(playerOwnerNumber) != null)
        {
            if (enteringItem.TimeToFlip >= 0f)
            {
                StartSizzleSound();
            }
            else
            {
                StartSizzleProblem();
            }
        }

        // Both events are always sent. When nothing entered or left, they carry EMPTY items.
        game.UpdateGame(new StoveEvent(enteringItem, playerOwnerNumber, StoveEvent.Type.Enter));
        game.UpdateGame(new StoveEvent(exitingItem, playerOwnerNumber, StoveEvent.Type.Exit));
    }


    [Server]
    private void FlipItem()
    {

        // A flip is ignored while the previous jump or rotation is still running. Server and
        // clients animate their own copies.
        if (DOTween.IsTweening(itemDisplay.transform))
        {
            return;
        }

        // Play the flip on the clients
        ClientsFlipItem();

        float animationTime = 0.5f;

        itemDisplay.transform.DOKill();
        itemDisplay.transform.DOJump(itemDisplay.transform.position, 0.25f, 1, animationTime);
        itemDisplay.transform.DOLocalRotate(new Vector3(0, 180, 0), animationTime, RotateMode.LocalAxisAdd).SetRelative();


        // A flip done after the item became overdue reports NEEDFLIP before the timer is reset.
        if (item.TimeToFlip <= 0f)
        {
            game.UpdateGame(new StoveEvent(item, playerOwnerNumber, StoveEvent.Type.NEEDFLIP));
        }

        item.TimeToFlip = item.GetData().BaseTimeToFlip;


        SetFlipText(false);
        StopAllSizzle();
        StartSizzleSound();

    }

    [ClientRpc]
    private void ClientsFlipItem()
    {
        if (DOTween.IsTweening(itemDisplay.transform))
        {
            return;
        }

        float animationTime = 0.5f;

        itemDisplay.transform.DOKill();
        itemDisplay.transform.DOJump(itemDisplay.transform.position, 0.25f, 1, animationTime);
        itemDisplay.transform.DOLocalRotate(new Vector3(0, 180, 0), animationTime, RotateMode.LocalAxisAdd).SetRelative();
    }

    [ClientRpc]
    private void SetFlipText(bool active)
    {
        flipText.SetActive(active);
    }

    [ClientRpc]
    private void StartSizzleSound()
    {
        double startTime = AudioSettings.dspTime;
        // Clip length in seconds is samples / frequency. For example, 88200 samples at 44100 Hz is
        // 2 s. Both clips are scheduled on the DSP clock, so the loop starts as the first clip
        // ends.
        double startDuration = (double)startSizzle.clip.samples / startSizzle.clip.frequency;

        double continueTime = startTime + startDuration;

        // Play the start clip now
        startSizzle.PlayScheduled(startTime);

        // Play the continueLoop clip once the start clip has finished
        continueSizzle.PlayScheduled(continueTime);
    }
    [ClientRpc]
    private void StartSizzleProblem()
    {
        startSizzle.Stop();
        continueSizzle.Stop();
        sizzleFail.Play();
    }

    [ClientRpc]
    private void StopAllSizzle()
    {
        startSizzle.Stop();
        continueSizzle.Stop();
        sizzleFail.Stop();
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        // Grease Fire interation
        if (interactingPlayer.item.ID == Item.ItemID.GREASE_BOTTLE)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to start grease fire";
        }

        if (IsOnFire)
        {
            return "The stove is on fire! You can't put anything in there!";
        }

        // Spatula interation
        if (interactingPlayer.item.ID == Item.ItemID.SPATULA && item.GetData().IsCookableFromStove)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to flip " + item.GetData().DisplayName;
        }

        // Stove is empty and player is holding something
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID == Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " + interactingPlayer.item.GetData().DisplayName + " on the stove";
        }

        // Stove has item and player is holding something
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put " + interactingPlayer.item.GetData().DisplayName + " on the stove";
        }

        // Stove has item and player is not holding anything
        if (interactingPlayer.item.ID == Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
        {
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to take " + item.GetData().DisplayName + " off of the stove";
        }

        return "";
    }
}
