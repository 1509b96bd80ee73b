/*
 * A lettuce head that the server cuts down hit by hit. A punch without a knife only shoves it. A
 * knife punch raises Cuts by one, reports a CUT event and plays effects on clients. Reaching
 * finalCuts makes the cuts hook spawn a LETTUCE ground item in its place, report DESTROYED and
 * despawn the head.
 */
using Mirror;
using System;
using UnityEngine;

public class Lettuce : InteractableItem
{
    [SyncVar(hook = nameof(HandleCutsChange))]
    public int Cuts;
    public int NetworkCuts { get => Cuts; set => GeneratedSyncVarSetter(value, ref Cuts, 1UL, HandleCutsChange); }

    [SerializeField] private GroundItem groundItemPrefab;
    [SerializeField] private RandomSound randomSound;
    [SerializeField] private Animator lettuceAnimator;
    [SerializeField] private ParticleSystem hitPartilces;
    [SerializeField] private Rigidbody lettuceBody;

    private Game game;
    /// <summary>
    /// Number of cuts needed to finish the lettuce; it also scales the Damage animator value.
    /// </summary>
    public const int finalCuts = 20;

    private void Awake()
    {
        game = FindObjectOfType<Game>();
    }


    [ServerCallback]
    private void FixedUpdate()
    {
        if (!NetworkServer.active) { return; }
        // Below a height of -25, the head gets a small upward and sideways velocity and moves to
        // the game's ultraSpawnLocation.
        if (this.transform.position.y < -25f)
        {
            //Lettuce Fell out of the world
            this.gameObject.GetComponent<Rigidbody>().velocity = new Vector3(0.5f, 1f, 0f);
            transform.position = game.ultraSpawnLocation.position;
        }
    }

    [ServerCallback]
    void HandleCutsChange(int oldCuts, int newCuts)
    {
        if (!NetworkServer.active) { return; }

        if (newCuts >= finalCuts)
        {
            GroundItem shreddedItem = Instantiate(groundItemPrefab);

            // The item is set before Spawn so that clients receive LETTUCE in the spawn data.
            shreddedItem.Networkitem = new Item(Item.ItemID.LETTUCE);
            shreddedItem.transform.position = this.transform.position;

            NetworkServer.Spawn(shreddedItem.gameObject);

            // -1 goes where CUT events carry the cutting player's number.
            game.UpdateGame(new LettuceEvent(LettuceEvent.Type.DESTROYED, -1, newCuts));
            NetworkServer.Destroy(this.gameObject);
        }
    }

    [Server]
    public override void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Lettuce::PunchInteract(NetworkGamePlayer)' called when server was not active"); return; }
        // Any held item other than KITCHEN_KNIFE counts as a plain punch: it fires the Punch
        // trigger and pushes the body along the camera's forward direction, with no cut counted.
        if (interactingPlayer.item.ID != Item.ItemID.KITCHEN_KNIFE) {

            interactingPlayer.GetNetworkAnimator().SetTrigger("Punch");
            lettuceBody.AddForce(interactingPlayer.playerCamera.transform.forward, ForceMode.Impulse);
            
            return;
        }

        // Damage runs from 0.05 after the first cut to 1.0 at the twentieth; for example, Cuts 9
        // gives 10 / 20 = 0.5.
        lettuceAnimator.SetFloat("Damage", (Cuts + 1) / (float)finalCuts);

        // The event carries the new count, 1 to 20.
        game.UpdateGame(new LettuceEvent(LettuceEvent.Type.CUT, interactingPlayer.PlayerNumber, Cuts + 1));

        playCutSound();
        
        playCutAnimation(interactingPlayer);

        // Set last: setting through NetworkCuts can destroy this object within the same call on the host.
        NetworkCuts = Cuts + 1;

    }

    [ClientRpc]
    private void playCutSound()
    {
        randomSound.PlaySound(); 
    }

    [ClientRpc]
    private void playCutAnimation(NetworkGamePlayer interactingPlayer)
    {
        interactingPlayer.GetComponent<EffectControl>().PlayKnifeSlash(gameObject.transform.position);
        hitPartilces.Play();
    }

}
