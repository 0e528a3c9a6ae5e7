using System.Collections.Generic;

/// <summary>
/// One ship in a battle (or in a bounty target's fleet): the ship config with its skin, its place
/// in the formation, its parts and the skill effects those parts bring. CombatState builds these
/// from the server's fleet entries. charType is "player" or "ai"; charId is the index in
/// CombatState.chars.
/// </summary>
public class ShipCombat
{
	/// <summary>The player's ship id (PlayerShipId).</summary>
	public long id;
	public Ship ship;
	public ShipClass shipclass;
	public int level;
	public int xp;
	/// <summary>0 means no skin; skin stays null unless skinId is one of the ship's skins.</summary>
	public int skinId;
	public ShipSkin skin;

	public int row;
	public int col;
	public string charType;
	public int charId;

	/// <summary>The ship's special, built from the first level 1 effect of ship.special; null when the ship has none.</summary>
	public CombatEffect ulti;

	/// <summary>Parts: weapons and crews accumulate, armor, shield and engine are one each.</summary>
	public List<PlayerInventory> shipWeapons = new List<PlayerInventory>();
	/// <summary>One entry per weapon, with its damage worked out and the weapon's own effects.</summary>
	public List<ShipEquip> shipEquips = new List<ShipEquip>();
	public PlayerInventory shipArmor;
	public PlayerInventory shipShield;
	public PlayerInventory shipEngine;
	public List<PlayerInventory> shipCrews = new List<PlayerInventory>();
	/// <summary>The crew in slot 1.</summary>
	public Crew mainCrew;

	/// <summary>Effects of the ship's parts, by the moment they trigger at (SkillEffect.Trigger).</summary>
	public List<CombatEffect> effectStats = new List<CombatEffect>();
	public List<CombatEffect> effectStartTurn = new List<CombatEffect>();
	public List<CombatEffect> effectStartAttack = new List<CombatEffect>();
	public List<CombatEffect> effectOnAttackHit = new List<CombatEffect>();
	public List<CombatEffect> effectStartDefend = new List<CombatEffect>();
	public List<CombatEffect> effectOnDefendHit = new List<CombatEffect>();
	public List<CombatEffect> effectEndDefend = new List<CombatEffect>();
	public List<CombatEffect> effectEndAttack = new List<CombatEffect>();

	public ShipCombat()
	{
	}

	/// <summary>
	/// Adds the effects of every skill of a part (armor, shield, engine or crew) to the list of
	/// the moment it triggers at. Each effect becomes a CombatEffect carrying its skill and the
	/// part's item. A stat effect aimed at this ship (target Default or Self) goes to effectStats;
	/// one aimed at other ships is queued in CombatState.additionalStatEffectList with this ship
	/// as its source, for CombatSkill to spread once both fleets are built. Effects triggering on
	/// death, critical, glancing hit or ulti have no list here and are dropped.
	/// </summary>
	public void AddEffects(PlayerInventory pio)
	{
		if (pio == null || pio.skills == null)
		{
			return;
		}
		foreach (PlayerInventorySkill pis in pio.skills)
		{
			if (pis == null || pis.effects == null)
			{
				continue;
			}
			foreach (SkillEffect e in pis.effects)
			{
				CombatEffect ce = new CombatEffect();
				ce.init(e);
				ce.skill = pis.skill;
				ce.item = pio.item;

				switch (e.triggerAt)
				{
					case (int)SkillEffect.Trigger.Stats:
						if (e.target == (int)SkillEffect.Target.Default || e.target == (int)SkillEffect.Target.Self)
						{
							effectStats.Add(ce);
						}
						else
						{
							CombatEffectSource ces = new CombatEffectSource();
							ces.shipSource = this;
							ces.combatEffect = ce;
							CombatState.additionalStatEffectList.Add(ces);
						}
						break;
					case (int)SkillEffect.Trigger.StartTurn:
						effectStartTurn.Add(ce);
						break;
					case (int)SkillEffect.Trigger.StartAttack:
						effectStartAttack.Add(ce);
						break;
					case (int)SkillEffect.Trigger.AttackOnHit:
						effectOnAttackHit.Add(ce);
						break;
					case (int)SkillEffect.Trigger.StartDefend:
						effectStartDefend.Add(ce);
						break;
					case (int)SkillEffect.Trigger.DefendOnHit:
						effectOnDefendHit.Add(ce);
						break;
					case (int)SkillEffect.Trigger.EndDefend:
						effectEndDefend.Add(ce);
						break;
					case (int)SkillEffect.Trigger.EndAttack:
						effectEndAttack.Add(ce);
						break;
				}
			}
		}
	}
}
