using UnityEngine;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// Drunk effect: inverted movement and water on the screen; all changes are made on the server only.
/// </summary>
public class DrunkEffect : Effect {
    private float waterIntensity = 0.5f;

    public DrunkEffect(EffectManager em, float time) : base(em, time) {
        this.Type = EffectType.DRUNK;
    }

    [ServerCallback]
    public override void StartEffect() {
        if (!NetworkServer.active)
            return;

        // A stunned player stays still; the stun's end then sees this effect and inverts.
        EM.Player.NetworkMoveDirection = EM.HasEffectOfType(EffectType.STUN) ? 0 : -1;
        StartWaterEffect();
    }

    [ServerCallback]
    public override void StopEffect() {
        if (!NetworkServer.active)
            return;

        EM.Player.NetworkMoveDirection = EM.HasEffectOfType(EffectType.STUN) ? 0 : 1;

        // Search for the tear effect, and use the water there, otherwise set it to zero
        TearEffect te = (TearEffect)EM.FindEffectOfType(EffectType.TEARS);
        if (te != null) {
            te.StartWaterEffect();
        }
        else {
            EM.DoWaterScreenEffect(0);
        }
    }

    [ServerCallback]
    public override void Update() {
        if (!NetworkServer.active)
            return;

        UpdateTimerAndFinishEffect();
    }

    [ServerCallback]
    public void StartWaterEffect()
    {
        if (!NetworkServer.active)
            return;

        EM.DoWaterScreenEffect(waterIntensity);
    }
}
