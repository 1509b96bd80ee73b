using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class TearEffect : Effect {
    private float waterIntensity = 0.25f;

    public TearEffect(EffectManager em, float time) : base(em, time) {
        this.Type = EffectType.TEARS;
    }

    [ServerCallback]
    public override void StartEffect() {
        if (!NetworkServer.active)
            return;

        StartWaterEffect();
    }

    [ServerCallback]
    public override void StopEffect() {
        if (!NetworkServer.active)
            return;

        // Search for the drunk effect, and use the water there, otherwise set it to zero
        DrunkEffect de = (DrunkEffect)EM.FindEffectOfType(EffectType.DRUNK);
        if (de != null) {
            de.StartWaterEffect();
        }
        else { 
            // Zero intensity clears the water only when no drunk effect remains.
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
