/*
 * Holds a skill with its cast time, base and remaining cooldown.
 */
using UnityEngine;

public class CombatActivatableSkill
{
    public Skill skill;
    public float baseCooldownTime;
    public float baseCastTime;
    public float currentCooldownTime;
}
