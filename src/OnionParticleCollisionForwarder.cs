/*
 * Relays particle collisions from this object to the parent OnionGrenade, which decides what
 * effect follows.
 */
using UnityEngine;

public class OnionParticleCollisionForwarder : MonoBehaviour
{
    [SerializeField] private OnionGrenade mainGrenadeScript;

    void Start()
    {
        // A reference set in the Inspector takes precedence; otherwise the nearest OnionGrenade up
        // the hierarchy is used.
        if (mainGrenadeScript == null)
        {
            mainGrenadeScript = GetComponentInParent<OnionGrenade>();
        }
    }

    private void OnParticleCollision(GameObject other)
    {
        Debug.Log("[PARTICLE HIT] A particle physically struck: " + other.name + " on Layer: " + LayerMask.LayerToName(other.layer));

        // Every particle hit is logged first, then forwarded when a grenade reference exists.
        if (mainGrenadeScript != null)
        {
            mainGrenadeScript.HandleParticleCollision(other);
        }
        else
        {
            Debug.LogError("[PARTICLE ERROR] ParticleCollisionForwarder doesn't have a reference to the main OnionGrenade script!");
        }
    }
}
