using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Keeps the player's running effects. Effects change state on the server only; the screen
/// effects and the stun sound reach every client by RPC.
/// </summary>
public class EffectManager : NetworkBehaviour
{
    public NetworkGamePlayer Player;

    [SerializeField] private ScreenVignetteController vignetteController;
    [SerializeField] private ScreenWaterController waterController;
    [SerializeField] private AudioSource stunSound;

    private readonly List<Effect> effects = new List<Effect>();

    private void Awake()
    {
        Player = GetComponent<NetworkGamePlayer>();
    }

    /// <summary>
    /// Adds and starts the effect. Effects of one type stack as separate instances.
    /// </summary>
    [Server]
    public void AddEffect(Effect effect)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void EffectManager::AddEffect(Effect)' called when server was not active"); return; }
        effects.Add(effect);
        effect.StartEffect();
    }

    public void RemoveEffect(Effect effect)
    {
        effects.Remove(effect);
    }

    public bool HasEffectOfType(Effect.EffectType type)
    {
        return FindEffectOfType(type) != null;
    }

    /// <summary>
    /// The first running effect of the type, or null.
    /// </summary>
    public Effect FindEffectOfType(Effect.EffectType type)
    {
        foreach (Effect effect in effects)
            if (effect.Type == type) return effect;
        return null;
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active) { return; }
        // A copy, since a finished effect removes itself from the list while updating.
        foreach (Effect effect in effects.ToArray())
            effect.Update();
    }

    [ClientRpc]
    public void DoVignetteScreenEffect(float intensity)
    {
        vignetteController.ToggleVignetteEffect(intensity);
    }

    [ClientRpc]
    public void DoWaterScreenEffect(float intensity)
    {
        waterController.ToggleWaterEffect(intensity);
    }

    [ClientRpc]
    public void DoStunSound(bool play)
    {
        if (play) stunSound.Play();
        else stunSound.Stop();
    }
}
