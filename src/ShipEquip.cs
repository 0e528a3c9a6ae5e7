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
	public int turnsRequiredForCooldown;
	public bool isSelectedForActivation;
	public List<CombatEffect> effects = new List<CombatEffect>();

	public ShipEquip()
	{
	}

	public void AddEffects(PlayerInventory pio)
	{
		effects.AddRange(PartEffects(pio));
	}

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
