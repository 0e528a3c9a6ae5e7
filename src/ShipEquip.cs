using System.Collections.Generic;

/// <summary>
/// One weapon of a ShipCombat as fought with: its slot, level and rarity, the damage worked out
/// from them, the turns it still needs before it can fire, and the effects its skills bring,
/// which go off with each of its hits.
/// </summary>
public class ShipEquip
{
	public Weapon weapon;
	public int itemOrder;
	public int level;
	public int rarity;
	public int damageFinal;
	/// <summary>0 means the weapon can fire this turn.</summary>
	public int turnsRequiredForCooldown;
	/// <summary>Whether the weapon fires in the ship's basic attack; the player can toggle it.</summary>
	public bool isSelectedForActivation;
	public List<CombatEffect> effects = new List<CombatEffect>();

	public ShipEquip()
	{
	}

	/// <summary>
	/// Adds every effect of the weapon entry's skills to effects, each as a CombatEffect carrying
	/// its skill and the weapon item.
	/// </summary>
	public void AddEffects(PlayerInventory pio)
	{
		effects.AddRange(PartEffects(pio));
	}

	/// <summary>Every effect of a part's skills, each as a CombatEffect carrying its skill and the part's item.</summary>
	public static IEnumerable<CombatEffect> PartEffects(PlayerInventory pio)
	{
		if (pio == null || pio.skills == null)
		{
			yield break;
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
				yield return ce;
			}
		}
	}
}
