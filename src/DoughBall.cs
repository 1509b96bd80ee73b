/*
 * Dough ball that players knead. On the server each punch raises a synced punch count, reports a
 * DoughEvent to the Game, and knocks the ball upward with a random sideways impulse, while a
 * ClientRpc tweens its mesh smaller. When the count reaches finalPunches, the ball is replaced by
 * a ground item holding a DOUGHBALL item. The Game reference is found lazily, and a ball that
 * falls below y -25 is reset to the game's center spawn.
 */
using Mirror;
using UnityEngine;
using DG.Tweening;
using UnityEngine.InputSystem;

public class DoughEvent
{
    public int PlayerNumber;
    /// <summary>
    /// The punches in this event; PunchInteract always sends 1.
    /// </summary>
    public int Punches;
    /// <summary>
    /// Whether ground was found under the ball when it was punched.
    /// </summary>
    public bool OnGround;

    public DoughEvent(int playerNumber, int punches, bool onGround)
    {
        PlayerNumber = playerNumber;
        Punches = punches;
        OnGround = onGround;
    }
}

public class DoughBall : InteractableItem
{
    [SerializeField]
    private Rigidbody rb;

    [SerializeField]
    private float finalPunches = 20;

    [SerializeField]
    private float UpForce;

    [SerializeField]
    private float maxOffset;

    [SerializeField]
    private GroundItem groundItemPrefab;

    [SerializeField]
    private GameObject doughMesh;

    [Header("Physics Checks")]
    [SerializeField]
    private float checkRadius;

    [SerializeField]
    private LayerMask groundLayer;

    /// <summary>
    /// Filled by GetGame, which Start calls so that PunchInteract can use the field directly.
    /// </summary>
    [HideInInspector]
    public Game game;

    [SyncVar]
    private int punches = 0;
    public int Networkpunches { get => punches; set => GeneratedSyncVarSetter(value, ref punches, 1UL, null); }

    public void Start()
    {
        GetGame();
    }

    // Called on client upon spawn
    public override void OnStartClient()
    {
        // Uses the same formula as Shrink but sets the scale at once, so a newly spawned client
        // matches the current count: 10 of 20 punches gives 1 - 0.8 * 0.5 = 0.6.
        float lerpVal = 0.8f * (punches / finalPunches);
        float scaleVal = 1 - lerpVal;
        doughMesh.transform.localScale = new Vector3(scaleVal, scaleVal, scaleVal);
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        // Respawn Dough Ball at Center if falls off the table
        if (transform.position.y < -25)
        {
            GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
            transform.position = GetGame().ultraSpawnLocation.position;
        }
    }

    [Server]
    public override void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        Networkpunches = punches + 1;
        // Checks a sphere of radius checkRadius, centred one radius below the ball, against
        // groundLayer only.
        var Was_Grounded = Physics.CheckSphere(transform.position + Vector3.down * checkRadius, checkRadius, groundLayer);
        game.UpdateGame(new DoughEvent(interactingPlayer.PlayerNumber, 1, Was_Grounded));
        // With finalPunches 20, the 20th punch spawns the dough item in the ball's place and
        // destroys the ball.
        if (punches >= finalPunches)
        {
            // Spawn Raw Dough Ball item where the dough was
            GroundItem dough = Instantiate(groundItemPrefab);
            dough.Networkitem = new Item(Item.ItemID.DOUGHBALL);
            dough.transform.position = transform.position;

            NetworkServer.Spawn(dough.gameObject);
            NetworkServer.Destroy(gameObject);
        }
        // Velocity is cleared first, so each punch bounces the ball the same way instead of adding
        // to its current motion.
        rb.velocity = new Vector3(0, 0, 0);
        rb.AddForce(new Vector3(Random.Range(-maxOffset, maxOffset), UpForce, Random.Range(-maxOffset, maxOffset)), ForceMode.Impulse);
        Shrink();
    }

    [ClientRpc]
    public void Shrink()
    {
        // Visual
        float lerpVal = 0.8f * (punches / finalPunches);
        float scaleVal = 1 - lerpVal;

        // DOKill stops any running scale tween before a new one starts, so quick punches do not
        // overlap. At full punches the scale reaches 0.2.
        doughMesh.transform.DOKill();
        doughMesh.transform.DOScale(new Vector3(scaleVal, scaleVal, scaleVal), 0.5f);
    }

    public Game GetGame()
    {
        if (game == null)
            game = FindObjectOfType<Game>();
        return game;
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        return "Press " + interactingPlayer.playerControls.Player.Fire.GetBindingDisplayString() + " to knead dough";
    }
}
