using UnityEngine;

/// <summary>
/// Plays the player's visual effects, such as the knife slash when cutting.
/// </summary>
public class EffectControl : MonoBehaviour
{
    [SerializeField] private ParticleSystem knifeSlash;

    public void PlayKnifeSlash(Vector3 position)
    {
        knifeSlash.transform.position = position;
        knifeSlash.Play();
    }
}
