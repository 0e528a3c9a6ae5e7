/*
 * Holds one ship's battle state and the arithmetic on it. AddEffects sorts part effects into
 * trigger lists, then Init builds stats from the ship at its level plus every fitted part, applies
 * the stored stat effects and fills hull and shield. Later stat effects arrive through
 * AddEffectStats and apply at once. Damage and shield heals end in capStats, and skill effects
 * reach stat fields by name through the string indexer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One ship in a battle (or in a bounty target's fleet): the ship config with its skin, its place
/// in the formation, its parts and the skill effects those parts bring. CombatState builds these
/// from the server's fleet entries. charType is "player" or "ai"; charId is the index in
/// CombatState.chars.
/// In battle (after Init) it also holds the ship's stats, worked out from the ship at its level and
/// its parts, its hull and shield, its action meter (the ship acts when action passes
/// currentMaxAction; speed fills it), what it has queued (CombatUtil.QueuedActionType), its
/// target, and the objects and bars that show it.
/// </summary>
public class ShipCombat
{
	public static Dictionary<string, bool> needsFloor = new Dictionary<string, bool>()
	{
		{ "hp", true },
		{ "hpMax", true },
		{ "shieldHp", true },
		{ "shieldHpMax", true },
	};

	public long id;
	public Ship ship;
	public ShipClass shipclass;
	public int level;
	public int xp;
	public int skinId;
	public ShipSkin skin;

	public int row;
	public int col;
	public string charType;
	public int charId;
	public int status;

	// Stats, from Init.
	public float hpMax;
	public float hp;
	public float shieldHpMax;
	public float shieldHp;
	public float shieldRegen;
	public float armor;
	public float resist;
	public float speed;
	public float accuracy;
	public float evasion;
	public float critical;
	public int power;
	public float defendEvasionBonus;
	public float multiplierHealHp = 1f;
	public float multiplierHealHpShield = 1f;
	public float multiplierUltiCooldown = 1f;
	public float multiplierUltiDelay = 1f;
	public float damage;
	public float hpLeft;

	public float totalWeaponDamageDealtPhysical;
	public float totalWeaponDamageDealtEnergy;
	public float totalWeaponDamageDealtExplosive;
	public float totalWeaponDamageAll;

	// Action meter and queued action.
	public float action;
	public float currentMaxAction = 100f;
	public int currentQueuedActionType;
	public CombatActivatableSkill ulti1;
	public string ShipSpecialName;
	public string ShipSpecialIconName;
	public ShipCombat target;
	public ShipCombat lastBasicAttackTarget;
	public ShipCombat lastSpecialTarget;

	// State in the battle.
	public bool isWarpingIn;
	public bool deactivated;
	public bool IsScheduledToExplode;
	public bool isBeingTargeted;

	// Scene objects: go is the ship's formation slot, shipGo the model under it.
	public GameObject go;
	public GameObject shipGo;
	public GameObject chargingEffect;
	public Vector3 originPosition;
	public Quaternion originRotation;
	public Vector3 shieldScale = new Vector3(2f, 2f, 2f);

	// Status panel and bars, set when the panel is made.
	public GameObject statusPanel;
	public CombatShipStatusUnityUIScript shipStatusScript;
	public Slider hpBar;
	public Slider shieldBar;
	public Slider actionBar;
	public float displayHp;
	public float displayHpTarget;
	public float displayShield;
	public float displayShieldTarget;

	public CombatEffect ulti;

	public List<PlayerInventory> shipWeapons = new List<PlayerInventory>();
	public List<ShipEquip> shipEquips = new List<ShipEquip>();
	public PlayerInventory shipArmor;
	public PlayerInventory shipShield;
	public PlayerInventory shipEngine;
	public List<PlayerInventory> shipCrews = new List<PlayerInventory>();
	public Crew mainCrew;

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

	public string Icon
	{
		get { return PlayerShip.IconOf(ship, skin); }
	}

	/// <summary>
	/// Remaining meter divided by speed, never negative: max 100, action 40 and speed 20 give 3,
	/// and once action passes the max it gives 0. After Init, speed is at least
	/// CombatUtil.MIN_SHIP_SPEED.
	/// </summary>
	public float timeUntilNextAction
	{
		get { return Mathf.Max(currentMaxAction - action, 0f) / speed; }
	}

	/// <summary>
	/// Reads and writes stats by name. A name that is not a public float or int field reads as
	/// null, and writing it logs a warning and changes nothing. Writes use Convert.ChangeType, so a
	/// float written into an int field such as power is rounded: 12.6 becomes 13.
	/// </summary>
	public object this[string fieldName]
	{
		get
		{
			FieldInfo f = StatField(fieldName);
			return f == null ? null : f.GetValue(this);
		}
		set
		{
			FieldInfo f = StatField(fieldName);
			if (f == null)
			{
				Utils.DebugLogWarning("ShipCombat has no field " + fieldName);
				return;
			}
			f.SetValue(this, Convert.ChangeType(value, f.FieldType));
		}
	}

	/// <summary>
	/// Null or empty names give null, as do fields of any other type and properties; only public
	/// instance float or int fields count.
	/// </summary>
	static FieldInfo StatField(string fieldName)
	{
		if (string.IsNullOrEmpty(fieldName))
		{
			return null;
		}
		FieldInfo f = typeof(ShipCombat).GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
		return f != null && (f.FieldType == typeof(float) || f.FieldType == typeof(int)) ? f : null;
	}

	public bool isTeam()
	{
		return charType == "player";
	}

	/// <summary>
	/// Runs after the part slots are set and AddEffects has run; admGo is the formation slot whose
	/// start position and rotation are kept.
	/// </summary>
	public void Init(GameObject admGo)
	{
		go = admGo;
		originPosition = admGo.transform.position;
		originRotation = admGo.transform.rotation;

		PlayerShip ps = new PlayerShip();
		ps.ship = ship;
		ps.level = level;
		Dictionary<string, float> stats = ps.GetStatsVal(level);
		hpMax = Stat(stats, "HP");
		armor = Stat(stats, "Armor");
		resist = Stat(stats, "Resist");
		power = (int)Stat(stats, "Power");
		speed = Stat(stats, "Speed");
		evasion = Stat(stats, "Evasion");
		critical = Stat(stats, "Critical");
		shieldHpMax = 0f;
		shieldRegen = 0f;
		accuracy = 0f;

		// Weapons, armor, shield, engine and crews in one list; empty slots (null or with no item)
		// are skipped, so a ship with no parts keeps its base stats.
		List<PlayerInventory> parts = new List<PlayerInventory>(shipWeapons);
		parts.Add(shipArmor);
		parts.Add(shipShield);
		parts.Add(shipEngine);
		parts.AddRange(shipCrews);
		foreach (PlayerInventory part in parts)
		{
			if (part == null || part.item == null)
			{
				continue;
			}
			Dictionary<string, float> ps2 = part.GetStatsVal(0, 0);
			hpMax += Stat(ps2, "HP");
			armor += Stat(ps2, "Armor");
			resist += Stat(ps2, "Resist");
			shieldHpMax += Stat(ps2, "Shield");
			shieldRegen += Stat(ps2, "Recovery");
			power += (int)Stat(ps2, "Power");
			speed += Stat(ps2, "Speed");
			evasion += Stat(ps2, "Evasion");
			// Accuracy comes only from crew members; the ship's own stats and other parts add
			// none, so a crewless ship has accuracy 0.
			accuracy += part.item is Crew ? Stat(ps2, "Accuracy") : 0f;
			critical += Stat(ps2, "Critical");
		}
		speed = Mathf.Max(speed, CombatUtil.MIN_SHIP_SPEED);

		// Effects go after parts, so a stat scaled by valueOf reads the total with parts, and
		// before hp is filled, so a bonus to hpMax or shieldHpMax starts the ship full.
		foreach (CombatEffect ce in effectStats)
		{
			ApplyEffectStat(ce);
		}
		initialized = true;

		hp = hpMax;
		shieldHp = shieldHpMax;
		capStats();
		displayHp = hp;
		displayHpTarget = hp;
		displayShield = shieldHp;
		displayShieldTarget = shieldHp;
		action = 0f;
		currentQueuedActionType = (int)CombatUtil.QueuedActionType.None;
		isWarpingIn = true;
		deactivated = false;
		IsScheduledToExplode = false;
	}

	/// <summary>
	/// False until Init; decides whether AddEffectStats applies an effect now or only stores it for
	/// Init.
	/// </summary>
	private bool initialized;

	static float Stat(Dictionary<string, float> stats, string key)
	{
		float v;
		return stats.TryGetValue(key, out v) ? v : 0f;
	}

	/// <summary>
	/// Null is ignored. After Init the effect is also applied and hp and shieldHp clamped, since a
	/// lowered maximum may leave them above it.
	/// </summary>
	public void AddEffectStats(CombatEffect combatEffect)
	{
		if (combatEffect == null)
		{
			return;
		}
		effectStats.Add(combatEffect);
		if (initialized)
		{
			ApplyEffectStat(combatEffect);
			capStats();
		}
	}

	/// <summary>
	/// Adds to the stat named by actionTarget; targets that are not float or int fields do nothing.
	/// The amount is effectValueBase plus effectValue, or, with valueOf, plus effectValue times
	/// that stat: base 5, value 0.1 and valueOf hpMax 1000 add 105.
	/// </summary>
	void ApplyEffectStat(CombatEffect ce)
	{
		if (ce == null || ce.effect == null || this[ce.effect.actionTarget] == null)
		{
			return;
		}
		float value = ce.effect.effectValueBase + ce.effect.effectValue;
		if (!string.IsNullOrEmpty(ce.effect.valueOf) && this[ce.effect.valueOf] != null)
		{
			value = ce.effect.effectValueBase + ce.effect.effectValue * Convert.ToSingle(this[ce.effect.valueOf]);
		}
		this[ce.effect.actionTarget] = Convert.ToSingle(this[ce.effect.actionTarget]) + value;
	}

	/// <summary>
	/// Keeps hp and shieldHp between 0 and their maxima; a negative maximum is treated as 0.
	/// </summary>
	public void capStats()
	{
		hp = Mathf.Clamp(hp, 0f, Mathf.Max(hpMax, 0f));
		shieldHp = Mathf.Clamp(shieldHp, 0f, Mathf.Max(shieldHpMax, 0f));
	}

	public void receiveDamage(int dmg)
	{
		hp -= dmg;
		capStats();
	}

	public void HealShield(float amount, bool useHealMultiplier = false)
	{
		if (useHealMultiplier)
		{
			amount *= multiplierHealHpShield;
		}
		shieldHp += amount;
		capStats();
	}

	public float GetShipHpPercent()
	{
		return hp / hpMax;
	}

	public float GetShipActionPercent()
	{
		return action / currentMaxAction;
	}

	/// <summary>
	/// The meter never goes below 0 but has no upper bound here; the bar and countdown only refresh
	/// when asked and a bar exists.
	/// </summary>
	public void AddShipAction(float amount, bool updateBar = false)
	{
		action = Mathf.Max(action + amount, 0f);
		if (updateBar && actionBar != null)
		{
			actionBar.value = action;
			UpdateActionCountdown();
		}
	}

	/// <summary>
	/// Also rescales the bar and recolours its fill when present, and refreshes the countdown
	/// against the new maximum.
	/// </summary>
	public void SetCurrentMaxAction(float maxAction, Color32 barColor)
	{
		currentMaxAction = maxAction;
		if (actionBar != null)
		{
			actionBar.maxValue = maxAction;
			actionBar.value = action;
			if (actionBar.fillRect != null)
			{
				Image fill = actionBar.fillRect.GetComponent<Image>();
				if (fill != null)
				{
					fill.color = barColor;
				}
			}
		}
		UpdateActionCountdown();
	}

	/// <summary>
	/// With endDefend, a queued defend ends here: its evasion bonus is dropped and the queue moves
	/// to ActionCooldown. Other queued actions are left as they are.
	/// </summary>
	public void ResetAction(bool endDefend)
	{
		action = 0f;
		if (endDefend && currentQueuedActionType == (int)CombatUtil.QueuedActionType.Defend)
		{
			defendEvasionBonus = 0f;
			currentQueuedActionType = (int)CombatUtil.QueuedActionType.ActionCooldown;
		}
		if (actionBar != null)
		{
			actionBar.value = action;
		}
	}

	/// <summary>
	/// Restores shieldRegen of shield, scaled by multiplierHealHpShield, and sets
	/// defendEvasionBonus to 0.2 until ResetAction(true) or ResetTempEffects clears it.
	/// </summary>
	public void PerformDefendAction()
	{
		HealShield(shieldRegen, true);
		defendEvasionBonus = 0.2f;
	}

	public void ResetTempEffects()
	{
		defendEvasionBonus = 0f;
	}

	/// <summary>
	/// Each call counts one unit: every effect cooldown drops by 1, stopping at 0. Only
	/// non-permanent start-turn effects with a positive effectDuration also lose duration and are
	/// removed at 0; the loop runs backwards so a removal skips no entry.
	/// </summary>
	public void UpdateCooldown()
	{
		List<CombatEffect>[] lists = { effectStats, effectStartTurn, effectStartAttack, effectOnAttackHit, effectStartDefend, effectOnDefendHit, effectEndDefend, effectEndAttack };
		foreach (List<CombatEffect> list in lists)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				CombatEffect ce = list[i];
				if (ce.effectCooldownInSeconds > 0)
				{
					ce.effectCooldownInSeconds = Mathf.Max(ce.effectCooldownInSeconds - 1f, 0f);
				}
				if (list == effectStartTurn && !ce.effectIsPermanent && ce.effectDuration > 0)
				{
					ce.effectDurationInSeconds -= 1f;
					if (ce.effectDurationInSeconds <= 0f)
					{
						list.RemoveAt(i);
					}
				}
			}
		}
		foreach (ShipEquip se in shipEquips)
		{
			foreach (CombatEffect ce in se.effects)
			{
				if (ce.effectCooldownInSeconds > 0)
				{
					ce.effectCooldownInSeconds = Mathf.Max(ce.effectCooldownInSeconds - 1f, 0f);
				}
			}
		}
	}

	public void UpdateSkillCooldownTime(float updatePeriod)
	{
		if (ulti1 != null && ulti1.currentCooldownTime > 0f)
		{
			ulti1.currentCooldownTime = Mathf.Max(ulti1.currentCooldownTime - updatePeriod, 0f);
		}
	}

	public void ResetWeaponDamageDealtCounter()
	{
		totalWeaponDamageDealtPhysical = 0f;
		totalWeaponDamageDealtEnergy = 0f;
		totalWeaponDamageDealtExplosive = 0f;
		totalWeaponDamageAll = 0f;
	}

	public void UpdateActionCountdown()
	{
		if (shipStatusScript != null && shipStatusScript.CountdownLabel != null)
		{
			// Converts the remaining meter to time via CombatUtil.CalculateActionDelay and shows
			// one decimal: 2.46 shows as "2.5s".
			float seconds = CombatUtil.CalculateActionDelay(speed, Mathf.Max(currentMaxAction - action, 0f));
			shipStatusScript.CountdownLabel.text = seconds.ToString("F1") + "s";
		}
	}

	public void ShowChargingEffect(bool show)
	{
		if (chargingEffect != null)
		{
			chargingEffect.SetActive(show);
		}
	}

	public void ShowCrewDialogue(bool show)
	{
		if (shipStatusScript == null || shipStatusScript.CrewDialogue == null)
		{
			return;
		}
		// The label is only rewritten when showing; a ship with no mainCrew shows an empty line.
		if (show && shipStatusScript.CrewDialogueLabel != null)
		{
			shipStatusScript.CrewDialogueLabel.text = mainCrew != null ? mainCrew.dialog : string.Empty;
		}
		shipStatusScript.CrewDialogue.SetActive(show);
	}

	public void ShowBeingTargetedUI(bool show)
	{
		isBeingTargeted = show;
	}

	/// <summary>
	/// Sorts each part effect into the list for its trigger; other triggers are dropped. Stat
	/// effects added here reach the stats only when Init runs, so this comes first.
	/// </summary>
	public void AddEffects(PlayerInventory pio)
	{
		foreach (CombatEffect ce in ShipEquip.PartEffects(pio))
		{
			SkillEffect e = ce.effect;
			switch (e.triggerAt)
			{
				case (int)SkillEffect.Trigger.Stats:
					// Stat effects for this ship are kept; those aimed elsewhere go to
					// CombatState.additionalStatEffectList with this ship as their source.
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
