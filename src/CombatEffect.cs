/*
 * Wraps a skill effect for combat. init copies the effect's duration, cooldown and permanence into
 * mutable counters and clears hasTriggered. CombatEffectSource pairs such an effect with the
 * ShipCombat it came from.
 */
using UnityEngine;


public class CombatEffectSource
{
    public ShipCombat shipSource;
    public CombatEffect combatEffect;
}

public class CombatEffect
{
    public SkillEffect effect;
    public int      effectDuration;
    public int      effectCooldown;
    public float    effectDurationInSeconds;
    public float    effectCooldownInSeconds;
    public bool     effectIsPermanent;
    public bool     hasTriggered;
    public Skill    skill;
    public Item     item;
    

    public CombatEffect()
    {

    }

    public void init(SkillEffect e)
    {
        this.effect = e;
        this.effectDuration = e.duration;
        this.effectCooldown = e.cooldown;
        this.effectDurationInSeconds = e.duration;
        // The cooldown in seconds starts at zero, while the cooldown count copies e.cooldown.
        this.effectCooldownInSeconds = 0;
        this.effectIsPermanent = e.isPermanent;
        this.hasTriggered = false;
    }

}
