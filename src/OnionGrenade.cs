/*
 * Runs a thrown onion on the server. Once the grenade overlaps something it counts as landed, and
 * clients play the particle burst. After timeToDespawn seconds the object is despawned. Particle
 * hits forwarded from the child collider give every player except the thrower a 10-second
 * TearEffect.
 */
using UnityEngine;
using Mirror;

public class OnionGrenade : NetworkBehaviour
{
    [SerializeField] private GameObject grenade;
    [SerializeField] private ParticleSystem onionParticles;
    [SerializeField] private float timeToDespawn = 3f;

    private SphereCollider grenadeCollider;
    private SphereCollider grenadePlayerCollider;

    public int ThrownPlayerNumber;

    private bool alreadyLanded = false;

    void Start()
    {
        grenadeCollider = grenade.GetComponent<SphereCollider>();
    }

    [ServerCallback]
    private void FixedUpdate()
    {
        if (!NetworkServer.active) { return; }

        // After landing, the timer drops by one fixed step per call; 3 seconds at a 0.02 step
        // lasts 150 calls.
        if (alreadyLanded)
        {
            if (timeToDespawn > 0)
            {
                timeToDespawn -= Time.fixedDeltaTime;
            }
            else
            {
                NetworkServer.Destroy(this.gameObject);
                return;
            }
        }

        // The search radius is widened by 0.2, and two or more hits count as a landing; the
        // grenade's own collider can be one of them.
        Collider[] colliders = Physics.OverlapSphere(transform.position, grenadeCollider.radius + 0.2f);
        if (colliders.Length >= 2)
        {
            alreadyLanded = true;
            ShowParticles();
        }
    }

    [ClientRpc]
    private void ShowParticles()
    {
        onionParticles.Play();
    }

    public void HandleParticleCollision(GameObject hitObject)
    {
        // Make sure only the server calculates game logic/damage
        if (!isServer) return;

        // Check if the object belongs to a player
        if (hitObject.name.StartsWith("GamePlayer"))
        {
            // Find the network player component
            NetworkGamePlayer player = hitObject.GetComponentInParent<NetworkGamePlayer>();

            // The thrower is left out by comparing PlayerNumber with ThrownPlayerNumber, and a
            // player without an EM gets no effect.
            if (player != null && player.EM != null && player.PlayerNumber != ThrownPlayerNumber)
            {
                Debug.Log("Tearing up player via particle collision: " + hitObject.name);

                player.EM.AddEffect(new TearEffect(player.EM, 10f));
            }
        }
    }
}
