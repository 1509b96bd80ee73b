using UnityEngine;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// Stun effect: while active the player cannot move or punch, with a dimmed screen and stun sound;
/// all changes are made on the server only.
/// </summary>
public class StunEffect : Effect {
    private float vignetteIntensity = 0.568f;

    public StunEffect(EffectManager em, float time) : base(em, time) {
        this.Type = EffectType.STUN;
    }

    [ServerCallback]
    public override void StartEffect() {
        if (!NetworkServer.active)
            return;

        EM.DoVignetteScreenEffect(vignetteIntensity);
        EM.DoStunSound(true);
        // Zero direction stops movement; StopEffect restores it to 1, or -1 if a drunk effect is
        // still active.
        EM.Player.NetworkMoveDirection = 0;
        EM.Player.NetworkCanPunch = false;
    }

    [ServerCallback]
    public override void StopEffect() {
        if (!NetworkServer.active)
            return;

        // An intensity of 1 is what this code sets when the stun ends, undoing the 0.568 dim.
        EM.DoVignetteScreenEffect(1f);
        EM.DoStunSound(false);
        // If drunk, switch the direction
        if (EM.HasEffectOfType(Effect.EffectType.DRUNK)) {
            EM.Player.NetworkMoveDirection = -1;
        } else {
            EM.Player.NetworkMoveDirection = 1;
        }       
        EM.Player.NetworkCanPunch = true;
    }

    [ServerCallback]
    public override void Update() {
        if (!NetworkServer.active)
            return;

        UpdateTimerAndFinishEffect();
    }
}
