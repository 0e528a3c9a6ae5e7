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
	/// <summary>Stats kept whole: a skill effect changing them is rounded down.</summary>
	public static Dictionary<string, bool> needsFloor = new Dictionary<string, bool>()
	{
		{ "hp", true },
		{ "hpMax", true },
		{ "shieldHp", true },
		{ "shieldHpMax", true },
	};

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
	/// <summary>The fleet entry's status, as the server gives it for a bounty target's ships.</summary>
	public int status;

	// Stats, from Init.
	public float hpMax;
	public float hp;
	public float shieldHpMax;
	public float shieldHp;
	/// <summary>Shield regained on each turn that ends a cooldown, and by defending.</summary>
	public float shieldRegen;
	public float armor;
	public float resist;
	public float speed;
	/// <summary>Added to each weapon's own accuracy.</summary>
	public float accuracy;
	public float evasion;
	public float critical;
	/// <summary>The ship's power: its charge at its level plus its engine's capacity. Specials scale with it.</summary>
	public int power;
	/// <summary>Evasion added while the ship defends (20%), until its next turn.</summary>
	public float defendEvasionBonus;
	/// <summary>Multipliers of the heals the ship receives and of its special's cooldown and cast time.</summary>
	public float multiplierHealHp = 1f;
	public float multiplierHealHpShield = 1f;
	public float multiplierUltiCooldown = 1f;
	public float multiplierUltiDelay = 1f;
	/// <summary>The last damage (negative: heal) a skill effect did to the hull.</summary>
	public float damage;
	/// <summary>Share of the hull left when the battle ended, 0 to 1.</summary>
	public float hpLeft;

	/// <summary>Damage the ship's weapons dealt (or took) in the attack being worked out, by type.</summary>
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
	/// <summary>Team ships warp in on their first turn; until then they can't be targeted.</summary>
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

	/// <summary>The icon texture: the skin's icon when a skin with one is used, else the ship's prefab name.</summary>
	public string Icon
	{
		get { return PlayerShip.IconOf(ship, skin); }
	}

	/// <summary>Seconds (in action time) until the ship's meter is full.</summary>
	public float timeUntilNextAction
	{
		get { return Mathf.Max(currentMaxAction - action, 0f) / speed; }
	}

	/// <summary>
	/// A stat or state field by its name, as skill effects name them ("hp", "shieldHpMax",
	/// "armor"...); null for a name the ship has no field for. Setting converts to the field's type.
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
	/// Places the ship in battle at its formation slot admGo and works out its stats: the ship's
	/// at its level (PlayerShip.GetStatsVal), plus its parts' at their level and rarity
	/// (PlayerInventory.GetStatsVal), plus the stat effects aimed at it; then it starts with full
	/// hull and shield and warps in.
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
			accuracy += part.item is Crew ? Stat(ps2, "Accuracy") : 0f;
			critical += Stat(ps2, "Critical");
		}
		speed = Mathf.Max(speed, CombatUtil.MIN_SHIP_SPEED);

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

	private bool initialized;

	static float Stat(Dictionary<string, float> stats, string key)
	{
		float v;
		return stats.TryGetValue(key, out v) ? v : 0f;
	}

	/// <summary>
	/// Adds a stat effect another ship's part aims at this one. Applied at Init, or at once when
	/// the ship is already in battle.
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

	/// <summary>Raises the effect's stat by its base value plus its value (times the ValueOf stat when named).</summary>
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

	/// <summary>Keeps hull and shield between 0 and their maximum.</summary>
	public void capStats()
	{
		hp = Mathf.Clamp(hp, 0f, Mathf.Max(hpMax, 0f));
		shieldHp = Mathf.Clamp(shieldHp, 0f, Mathf.Max(shieldHpMax, 0f));
	}

	/// <summary>Takes damage on the hull (a negative amount repairs it), between 0 and hpMax.</summary>
	public void receiveDamage(int dmg)
	{
		hp -= dmg;
		capStats();
	}

	/// <summary>
	/// Recharges the shield by amount, up to shieldHpMax; with useHealMultiplier the ship's
	/// multiplierHealHpShield scales it.
	/// </summary>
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

	/// <summary>How full the meter is; a ship needing no action for its next turn (a special cast at once) is infinitely ready.</summary>
	public float GetShipActionPercent()
	{
		return action / currentMaxAction;
	}

	/// <summary>Fills the action meter (a negative amount drains it, not below 0); with updateBar the bar shows it at once.</summary>
	public void AddShipAction(float amount, bool updateBar = false)
	{
		action = Mathf.Max(action + amount, 0f);
		if (updateBar && actionBar != null)
		{
			actionBar.value = action;
			UpdateActionCountdown();
		}
	}

	/// <summary>Sets how full the meter must be for the next turn, and the bar's colour for it.</summary>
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
	/// Empties the meter for the turn the ship takes now. With endDefend, a ship whose defence
	/// has lasted its turn stops defending (its evasion bonus ends) and goes on as after a
	/// cooldown, so it chooses its next action.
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

	/// <summary>Defends: recharges the shield by its regen and raises evasion by 20% until the ship's next turn.</summary>
	public void PerformDefendAction()
	{
		HealShield(shieldRegen, true);
		defendEvasionBonus = 0.2f;
	}

	/// <summary>Ends what lasts only until the ship's next turn: the defence bonus.</summary>
	public void ResetTempEffects()
	{
		defendEvasionBonus = 0f;
	}

	/// <summary>
	/// A turn has passed for the ship's skill effects: each cooldown drops by one, and an effect
	/// another ship put on it for a number of turns (these go to its start of turn effects; see
	/// CombatSkill's Apply) loses one, leaving at none unless permanent. The ship's own effects
	/// stay: their duration is that of what they apply.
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

	/// <summary>Counts the special's cooldown down by the time passed (in action time).</summary>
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

	/// <summary>Shows on the status panel the seconds until the ship's next turn.</summary>
	public void UpdateActionCountdown()
	{
		if (shipStatusScript != null && shipStatusScript.CountdownLabel != null)
		{
			float seconds = CombatUtil.CalculateActionDelay(speed, Mathf.Max(currentMaxAction - action, 0f));
			shipStatusScript.CountdownLabel.text = seconds.ToString("F1") + "s";
		}
	}

	/// <summary>Shows or hides the glow around a ship charging its special.</summary>
	public void ShowChargingEffect(bool show)
	{
		if (chargingEffect != null)
		{
			chargingEffect.SetActive(show);
		}
	}

	/// <summary>Shows or hides the main crew's line over the ship.</summary>
	public void ShowCrewDialogue(bool show)
	{
		if (shipStatusScript == null || shipStatusScript.CrewDialogue == null)
		{
			return;
		}
		if (show && shipStatusScript.CrewDialogueLabel != null)
		{
			shipStatusScript.CrewDialogueLabel.text = mainCrew != null ? mainCrew.dialog : string.Empty;
		}
		shipStatusScript.CrewDialogue.SetActive(show);
	}

	/// <summary>Marks the ship as the target of the action being chosen.</summary>
	public void ShowBeingTargetedUI(bool show)
	{
		isBeingTargeted = show;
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
		foreach (CombatEffect ce in ShipEquip.PartEffects(pio))
		{
			SkillEffect e = ce.effect;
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
