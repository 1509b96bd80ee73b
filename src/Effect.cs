/*
 * Base for timed effects: each subclass's per-frame Update calls UpdateTimerAndFinishEffect, which
 * stops the effect and removes it from its EffectManager once its time runs out.
 */
using UnityEngine;

public abstract class Effect
{
   public enum EffectType
   {
      TEARS,
      DRUNK,
      STUN
   }

   protected EffectManager EM;
   public float RemainingTime;

   public float DefaultTime { get; protected set; }
   public EffectType Type { get; protected set; }

   protected bool started;

   public Effect(EffectManager em, float time)
   {
      EM = em;
      RemainingTime = time;
   }

   public abstract void StartEffect();
   public abstract void StopEffect();
   public abstract void Update();

   protected void UpdateTimerAndFinishEffect()
   {
      RemainingTime -= Time.deltaTime;
      // The countdown uses frame time, so it can overshoot. For example, 0.5 remaining minus a 0.6
      // deltaTime leaves -0.1, which ends the effect.
      if(RemainingTime <= 0)
      {
         StopEffect();
         EM.RemoveEffect(this);
      }
   }
}
