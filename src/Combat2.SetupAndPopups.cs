/*
 * Sets up a combat scene and drives its short presentation effects: loading the backdrop scene,
 * placing each ship with its shield, colliders, thrusters and status panel, attack-arc indicators,
 * floating damage numbers and cutscene camera moves. InitCombat copies the fleet data from
 * CombatState into this class and then calls InitShipFormation, which fills each ship's ShipCombat
 * with its spawned objects and starting action value. The indicator, popup and camera coroutines
 * all run on per-frame Time.deltaTime loops and take the caller's ShipCombat. Several of them
 * reuse fields shared across the class, such as the two lazily created indicator objects and the
 * main camera, which iTween moves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Svelto.Tasks;
using UniRx;

/// <summary>
/// This class deals with the combat loops, animation load & movement according to combat phases.
/// </summary>
public partial class Combat2 : MonoBehaviour
{
	// Request the host scene to be loaded in advance ! Parallel scenes are meant to be used like this
	IEnumerator InitSpaceScene()
	{
		// A stage scene is used only when it is neither null nor empty; otherwise the default name
		// stays.
		string spaceName = "SpaceScene_MainMenu";
		if (CombatState.selectedStage != null && CombatState.selectedStage.stage.scene != null && CombatState.selectedStage.stage.scene != string.Empty)
			spaceName = CombatState.selectedStage.stage.scene;

		// In PvP the stage scene is ignored and a coin flip picks one of two fixed scenes: a seed
		// of 0.5 or below chooses the first.
		if (CombatState.state == "pvp")
		{
			// Pick 2 latest scenes for PVP
			float seed = UnityEngine.Random.Range(0f, 1f);
			if (seed <= 0.5f)
				spaceName = "SpaceScene_MainMenu";
			else
				spaceName = "SpaceScene_Blue2";
		}
		// sceneLoadingStage is only advanced after the bundle coroutine has fully run, so code
		// that counts stages waits for the space scene to be placed under spaceSceneHolder.
		yield return StartCoroutine(Utils.GetSpaceSceneAssetBundle(spaceName, spaceSceneHolder, Vector3.zero));

		// Only increment the scene load on successful loading
		sceneLoadingStage++;
	}

	void InitCombat()
	{
		Debug.Log("INIT COMBAT");
		// The starting camera pose and field of view are cached before the follow component is
		// added and the camera starts moving. defaultLookAt is the forward direction scaled by
		// 1000, not a point offset from the camera position.
		defaultCamPos = Camera.main.transform.position;
		defaultCamRotation = Camera.main.transform.rotation;
		defaultLookAt = Camera.main.transform.forward * 1000f;
		defaultFov = Camera.main.fieldOfView;

		cameraFollowScript = Camera.main.gameObject.AddComponent<SmoothFollowCSharp>();
		if (cameraFollowScript != null) {
			cameraFollowScript.target = null;
			cameraFollowScript.distance = 1.5f;
			cameraFollowScript.height = 0.8f;
			cameraFollowScript.heightDamping = 100;
			cameraFollowScript.rotationDamping = WEAPON_TRAVEL_DISTANCE;
		}

		var t = Camera.main.gameObject.AddComponent<F3DTime>();

		// Init combat stuffs
		playerCount = CombatState.playerCount;
		enemyCount = CombatState.enemyCount;
		totalCount = CombatState.totalCount;
		// The lists and grids come from CombatState itself, so InitShipFormation works on that
		// shared fleet data.
		chars = CombatState.chars;
		leftChars = CombatState.leftChars;
		rightChars = CombatState.rightChars;
		leftFormationGrid = CombatState.leftFormationGrid;
		rightFormationGrid = CombatState.rightFormationGrid;

		InitShipFormation();

		// Init BGM
		List<string> bgmList = new List<string>();
		bgmList.Add("ambushed");
		bgmList.Add("digital_soldier");
		bgmList.Add("joy_ride");
		bgmList.Add("techno");
		// Random.Range with int bounds excludes the maximum, so i runs from 0 to 3 and any of the
		// four tracks can be picked.
		int i = UnityEngine.Random.Range(0, bgmList.Count);
		AudioManager.current.play_bgm(bgmList[i], true);

		if (CombatState.isCombatTutorial) {
			initCombatTutorial();
			// Each tutorial flag is cleared right after its setup runs, so the next combat does
			// not start that tutorial again.
			CombatState.isCombatTutorial = false;
		}

		if (CombatState.isCombatTutorial2) {
			initCombatTutorial2();
			CombatState.isCombatTutorial2 = false;
		}

		ShowActionTimerDisplay(isShowingActionTimer);
	}

	void InitShipFormation ()
	{
		int formationRowCount = 3;
		// If there is no fleet data, an error message is shown and no ships are spawned.
		if (chars == null) {
			MessageControllerNew.ShowMessage ("Error loading fleet data.", MessageControllerNew.Type.Close, null, null);
			return;
		}

		CombatSkill.ProcessAdditionalStatSkillEffects ();

		foreach (ShipCombat c in chars) {
			// Slots are row-major with three columns per row: row 1, col 2 maps to index 5 of the
			// side's formation array.
			int formationIndex = (c.row * formationRowCount + c.col);
			GameObject[] formation;
			if (c.isTeam ()) {
				formation = leftFormation;
			} else {
				formation = rightFormation;
			}

			GameObject admGo = formation [formationIndex];

			// Instantiate ship
			GameObject shipGo;
			ShipPrefabScript shipPrefabScript;
			// If the prefab name does not resolve, Instantiate throws on the null asset; the catch
			// logs the names and ids and spawns a fixed fallback ship prefab, so every entry still
			// gets a shipGo.
			try {
				shipGo = Instantiate (Resources.Load ("Ships/" + c.ship.shipPrefab, typeof(GameObject)), admGo.transform.position, admGo.transform.rotation) as GameObject;
				shipPrefabScript = shipGo.GetComponent<ShipPrefabScript> ();
			} catch (Exception e) {
				Debug.LogError ("Asset not found " + c.ship.shipPrefab + " " + c.ship.id + " " + c.id);
				if (e != null)
					Debug.LogError (e.ToString ());

				shipGo = Instantiate (Resources.Load ("Ships/VonHoeppner", typeof(GameObject)), admGo.transform.position, admGo.transform.rotation) as GameObject;
				shipPrefabScript = shipGo.GetComponent<ShipPrefabScript> ();
			}

			// Assigning transform.parent keeps the world pose, and the ship was instantiated at
			// the slot's pose, so it sits exactly on its slot.
			shipGo.transform.parent = admGo.transform;
			c.shipGo = shipGo;
			c.Init (admGo);


			// Setup ship prefab script
			if (shipPrefabScript != null) {
				shipPrefabScript.id = (int)c.id;
				shipPrefabScript.skinId = c.skinId;
				shipPrefabScript.ship = c.ship;
				shipPrefabScript.InitModel ();

				if (c.shipShield != null && c.shipShield.item != null) {
					if ((c.shipShield.item as Shield).shieldPrefab != null) {
						string shieldPrefabName = (c.shipShield.item as Shield).shieldPrefab;
						Vector3 shieldScale = new Vector3 (2f, 2f, 2f);

						// The new shield takes the old collider's world scale, or 2 on each axis
						// when the prefab has none; the old collider is then destroyed so only the
						// new shield remains.
						if (shipPrefabScript.ShipShieldCollider != null) {
							shieldScale = shipPrefabScript.ShipShieldCollider.transform.lossyScale;
							c.shieldScale = shieldScale;

							Destroy (shipPrefabScript.ShipShieldCollider);
						}

						// Assign new shield prefab
						var mainShield = Instantiate (Resources.Load ("FX/Shield/" + shieldPrefabName), c.go.transform.position, c.go.transform.rotation) as GameObject;
						// localScale is set before parenting, while the object has no parent, so
						// the value is a world scale; parenting through transform.parent keeps it,
						// and the shield ends up matching the old collider's world size.
						mainShield.transform.localScale = shieldScale;
						mainShield.transform.parent = shipGo.transform;
						shipPrefabScript.ShipShieldCollider = mainShield;

						// The shield and hull collider scripts get a back-reference to their
						// ShipCombat so hits can be traced to the ship.
						ShipShieldColliderScript tempShipShieldScript = shipPrefabScript.ShipShieldCollider.GetComponentInChildren<ShipShieldColliderScript> ();
						if (tempShipShieldScript) {
							tempShipShieldScript.parentShip = c;
						}

						shipPrefabScript.SetShipShieldCollider (true);
					}
				}

				if (shipPrefabScript.ShipCollider != null) {
					shipPrefabScript.SetShipCollider (true);
					ShipColliderScript tempShipColliderScript = shipPrefabScript.ShipCollider.GetComponentInChildren<ShipColliderScript> ();
					if (tempShipColliderScript) {
						tempShipColliderScript.parentShip = c;
					}
				}

				// Ship special
				InitShipSpecial (c);

				// Add engine/thruster
				if (c.ship.id == 22 || c.ship.id == 40 || shipPrefabScript.isMecha) {
					// Only direct children named EnginePosition get an orange thruster; deeper
					// descendants are not searched.
					foreach (Transform t in c.shipGo.transform) {
						if (t.name == "EnginePosition") {
							GameObject thruster = Instantiate (Resources.Load ("FX/Engine/fx_OrangeThruster"), t.transform.position, t.transform.rotation) as GameObject;
							thruster.transform.parent = t.transform;
							thruster.SetActive (true);
						}
					}

					MechaPrefabScript mechaPrefabScript = shipGo.GetComponent<MechaPrefabScript> ();
					// A mecha with a thruster list gets one thruster on each listed object, and
					// its upper thruster holder is then turned off.
					if (mechaPrefabScript != null && mechaPrefabScript.AllThrusters != null && mechaPrefabScript.AllThrusters.Length > 0) {
						foreach (GameObject g in mechaPrefabScript.AllThrusters) {
							GameObject thruster = Instantiate (Resources.Load ("FX/Engine/fx_OrangeThruster"), g.transform.position, g.transform.rotation) as GameObject;
							thruster.transform.parent = g.transform;
							thruster.SetActive (true);
						}
						mechaPrefabScript.UpperThrustersHolder.SetActive (false);
					}
				} else {
					// Other ships get a blue thruster on each direct child named EngineHolder.
					foreach (Transform t in c.shipGo.transform) {
						if (t.name == "EngineHolder") {
							GameObject thruster = Instantiate (Resources.Load ("FX/Engine/fx_BlueThruster"), t.transform.position, t.transform.rotation) as GameObject;
							thruster.transform.parent = t.transform;
							thruster.SetActive (true);
						}
					}
				}

				// Init charging effect FX
				GameObject chargingFX = Instantiate (Resources.Load ("FX/fx_ChargingUp"), c.go.transform.position, c.go.transform.rotation) as GameObject;
				chargingFX.transform.SetParent (c.go.transform);
				c.chargingEffect = chargingFX;
				// The charging effect is created once per ship and hidden, so it can be toggled
				// later without spawning it again.
				c.ShowChargingEffect (false);

				// Init status display
				CreateStatusPanel (c);

				// Init equipment
				if (c.shipEquips != null) {
					for (int i = 0; i < c.shipEquips.Count; i++) {
						if (c.shipEquips [i] != null) {
							// Every equipped item starts marked for activation; null slots in the
							// list are skipped.
							c.shipEquips [i].isSelectedForActivation = true;
						}
					}
				}

				c.SetCurrentMaxAction (CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
				// Each ship starts with half of its action maximum filled.
				c.AddShipAction (c.currentMaxAction * 0.5f, true);

				if (c.isTeam()) {
					// Allied ships are moved 30 units back along their own forward axis. Enemies
					// stay on their slots, and their isWarpingIn is cleared.
					c.go.transform.position += c.go.transform.forward * (-30);
				} else {
					c.isWarpingIn = false;
				}
			}
		}
	}

	/// <summary>
	/// Plain accessor pair around game_state; no state values are checked here.
	/// </summary>
	public void SetState(string state)
	{
		game_state = state;
	}

	public string GetState()
	{
		return game_state;
	}

	IEnumerator AnimateAttackIndicatorCoroutine(ShipCombat c, ShipCombat t, float duration = 0.8f)
	{
		// Missing either ship ends the coroutine before anything is drawn or hidden.
		if (c == null || t == null)
			yield break;

		// The arc is drawn at once; after duration seconds of scaled time only that side's
		// indicator is hidden.
		AnimateAttackIndicator (c, t);

		float elapsedTime = 0;
		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		ShowAttackIndicator (false, c.isTeam ());
	}

	void AnimateAttackIndicator(ShipCombat c, ShipCombat t)
	{
		if (c == null || t == null)
			return;

		// A ship targeting itself gets no arc, and the indicator for its side is hidden.
		if (c == t) {
			ShowAttackIndicator(false, c.isTeam ());
			return;
		}

		var start = c.originPosition;
		var end = t.originPosition;

		int vertex_count = 20;
		// The ally and enemy indicators are each instantiated once, on first use, with 20 line
		// vertices. They stay hidden until selected, and later calls reuse them.
		if (attackIndicator == null) {
			attackIndicator = Instantiate (Resources.Load ("GUI/AttackIndicatorAlly", typeof(GameObject)), start, c.go.transform.rotation) as GameObject;
			lr = attackIndicator.GetComponentInChildren<LineRenderer> ();
			if (lr != null) {
				lr.SetVertexCount (vertex_count);
			}
			attackIndicator.SetActive (false);
		}

		if (attackIndicatorEnemy == null) {
			attackIndicatorEnemy = Instantiate (Resources.Load ("GUI/AttackIndicator", typeof(GameObject)), start, c.go.transform.rotation) as GameObject;
			lrEnemy = attackIndicatorEnemy.GetComponentInChildren<LineRenderer> ();
			if (lrEnemy != null) {
				lrEnemy.SetVertexCount (vertex_count);
			}
			attackIndicatorEnemy.SetActive (false);
		}
		    
		// Enemy attackers use the enemy indicator and its LineRenderer; allied attackers use the
		// ally ones.
		GameObject selectedGO = !c.isTeam() ? attackIndicatorEnemy : attackIndicator;
		LineRenderer selectedLR = !c.isTeam() ? lrEnemy : lr;

		if (!selectedGO.activeInHierarchy)
			selectedGO.SetActive (true);

		// Any running iTween on the indicator is stopped before it is repositioned, so an earlier
		// tween does not pull it away from the new start.
		iTween.Stop (selectedGO);

		selectedGO.transform.position = start;

		// Bezier
		// Calculate the midpoint and set the high point above the midpoint
		// The higher the high point, the more convex the curve.
		Vector3 distanceIJ = end - start;
		var targetDistance = distanceIJ.magnitude;
		// The control point is halfway along start→end and raised 3 units on world Y, so the arc
		// bulges upward whichever way the ships face.
		var midpoint = selectedGO.transform.position + distanceIJ.normalized * (targetDistance * 0.5f);
		midpoint += new Vector3 (0, 3, 0);

		// Plot simple bezier curve via 3 points
		if (selectedLR != null) {
			for (int i = 0; i < vertex_count; i++) {
				// t1 runs from 0 to 1 over the 20 vertices: vertex 0 is start, vertex 19 is end,
				// and vertex 10 (t1 ≈ 0.526) lies near the raised peak of the quadratic Bezier.
				float t1 = (float)i / (float)(vertex_count - 1);
				Vector3 pos = (1.0f - t1) * (1.0f - t1) * start + 2.0f * (1.0f - t1) * t1 * midpoint + t1 * t1 * end;
				selectedLR.SetPosition (i, pos);
			}
		}
	}

	void ShowAttackIndicator(bool flag, bool isTeam = true)
	{
		// If the indicator for that side has not been created yet, nothing happens.
		GameObject selectedGO = !isTeam ? attackIndicatorEnemy : attackIndicator;

		if (selectedGO != null) {
			selectedGO.SetActive (flag);
		}
	}

	void InitShipSpecial(ShipCombat c)
	{
		if (c == null || c.ship == null)
			return;

		// A ship without a special keeps sid 0, so both cast-time and cooldown tables are looked
		// up with key 0.
		int sid = 0;

		if (c.ship.special != null) {
			sid = c.ship.special.id;
			c.ShipSpecialName = c.ship.special.translatedName ();
			c.ShipSpecialIconName = c.ship.special.iconName;
		} else {
			Utils.DebugLog (" -- This ship does not have a special");
		}

		// A new skill replaces any earlier ulti1, and its base times change only when the tables
		// have an entry for sid.
		c.ulti1 = new CombatActivatableSkill ();

		if (HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.ContainsKey (sid)) {
			c.ulti1.baseCastTime = HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME [sid];
		}
		if (HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.ContainsKey (sid)) {
			c.ulti1.baseCooldownTime = HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME [sid];
		}
			
		c.ulti1.currentCooldownTime = 0f;
	}

	/// <summary>
	/// Waits waitFor seconds of scaled time, checked once per frame; with 0 or less it ends at
	/// once.
	/// </summary>
	public IEnumerator DelayCoroutine(float waitFor = 0f)
	{
		float elapsedTime = 0f;
		while (elapsedTime < waitFor) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	void CreatePopupTextShieldAndHull(TaskCollection seq, ShipCombat c, int shieldDmg, int shipDmg, float delay = 0.4f)
	{
		// The shield and hull popups go into one serial collection, so the hull number shows only
		// after the shield popup's delay. A zero value gets no popup, and the collection is added
		// to seq only when it holds a task.
		SerialTaskCollection t = new SerialTaskCollection ();
		string shidldText = LocalizationPackage.Language.Get ("SHIELD_TOUPPER", "Game Terms", "SHIELD");
		if (shieldDmg != 0) {
			// Shield damage is shown in white under the localized shield label; hull damage uses
			// the default red colors and no label. "N0" adds group separators and no decimals.
			t.Add (CreatePopupTextCouroutine (c, shieldDmg.ToString ("N0"), delay, PopupTextColorWhite, PopupTextColorWhite, shidldText));
		}

		if (shipDmg != 0) {
			t.Add (CreatePopupTextCouroutine (c, shipDmg.ToString ("N0"), delay));
		}

		if (t.registeredTasks > 0) {
			seq.Add (t);
		}
	}

	public IEnumerator CreatePopupTextCouroutine(ShipCombat c, string dmg, float delay = 0f, Color32? topColor = null, Color32? bottomColor = null, string extraInfo = "")
	{
		// Null colors fall back to the red top and bottom pair.
		topColor = (topColor == null) ? (Color32)PopupTextColorRedTop : topColor;
		bottomColor = (bottomColor == null) ? (Color32)PopupTextColorRedBottom : bottomColor;
		// The popup appears at once; the delay only decides how long the caller waits after it.
		CreatePopupText (dmg, c.go, topColor.Value, bottomColor.Value, extraInfo);

		if (delay == 0f)
			yield break;

		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	void CreatePopupText(string msg, GameObject go, Color32 topColor, Color32 bottomColor, string extraInfo = "")
	{
		// For popup text with new UnityGUI
		var poolManager = PoolManager.Pool ["PopupTextUnityUI"];
		// If the pool is missing, or the spawned object has no popup script, the call returns
		// without showing anything.
		if (poolManager == null)
			return;
		GameObject labelPrefab = poolManager.Spawn (true);
		PopupTextUnityScript script = labelPrefab.GetComponent<PopupTextUnityScript> ();
		if (script == null)
			return;

		Text mainLabel = script.popupMainLabel;
		Text extraLabel = script.popupExtraLabel;

		// Set position first
		labelPrefab.transform.SetParent (popupTextPanel.transform);

		// Set the data
		mainLabel.text = msg;
		if (script.popupMainLabelGradient != null) {
			script.popupMainLabelGradient.vertex1 = topColor;
			script.popupMainLabelGradient.vertex2 = bottomColor;
		}

		// The extra label shows only for a non-empty string; otherwise it is hidden, so a pooled
		// label reused from an earlier popup does not keep old text visible.
		if (extraInfo != string.Empty) {
			extraLabel.text = extraInfo;
			if (script.popupExtraLabelGradient != null) {
				script.popupExtraLabelGradient.vertex1 = topColor;
				script.popupExtraLabelGradient.vertex2 = bottomColor;
			}
			extraLabel.gameObject.SetActive (true);
		} else {
			extraLabel.gameObject.SetActive (false);
		}

		// Translate 3D to screen
		labelPrefab.transform.position = Camera.main.WorldToScreenPoint (go.transform.position);

		// Timeline for the 1.5 s popup: scale up and down over 0.3 s; move from 0.15 s over 1.3 s,
		// ending at 1.45 s; fade from 0.5 s over 1.0 s, ending at 1.5 s; the UniRx timer then
		// despawns it back into the pool.
		float elapsedTime = 1.5f;
		StartCoroutine (PopupTextScale (labelPrefab));
		StartCoroutine (PopupTextMove (labelPrefab, 0.15f, elapsedTime - 0.2f));
		StartCoroutine (PopupTextFadeOut (labelPrefab, 0.5f, elapsedTime - 0.5f));
		Observable.Timer (TimeSpan.FromSeconds (elapsedTime)).Subscribe (x => {
			poolManager.Despawn (labelPrefab);
		});
	}

	IEnumerator PopupTextFadeOut(GameObject labelPrefab, float delay, float duration)
	{
		if (labelPrefab == null)
			yield break;
		
		float elapsedTime = 0f;
		PopupTextUnityScript script = labelPrefab.GetComponent<PopupTextUnityScript>();
		if (script == null)
			yield break;

		// Alpha is reset to 1 first because pooled labels come back with the faded alpha of their
		// last use.
		script.popupCanvasGroup.alpha = 1f;

		// Delay
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// Fade out
		elapsedTime = 0f;
		while (elapsedTime < duration) {
			// Alpha falls linearly from 1 toward 0 over duration; at half the duration it is 0.5.
			script.popupCanvasGroup.alpha = Mathf.Lerp (1f, 0, elapsedTime / duration);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator PopupTextMove(GameObject labelPrefab, float delay, float duration)
	{
		if (labelPrefab == null)
			yield break;

		float elapsedTime = 0f;
		PopupTextUnityScript script = labelPrefab.GetComponent<PopupTextUnityScript>();
		if (script == null)
			yield break;

		// Delay
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		elapsedTime = 0f;
		Vector3 startPos = labelPrefab.transform.position;
		// The end point is read from the label's own tween target after the delay, and the label
		// moves linearly from where it was placed.
		Vector3 endPos = script.tweenTargetPosition.transform.position;
		while (elapsedTime < duration) {
			labelPrefab.transform.position = Vector3.Lerp (startPos, endPos, elapsedTime / duration);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator PopupTextScale(GameObject labelPrefab)
	{
		if (labelPrefab == null)
			yield break;

		float elapsedTime = 0f;
		float duration = 0.15f;

		// Animate
		labelPrefab.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
		labelPrefab.transform.scaleTo (duration, new Vector3 (1.5f, 1.5f, 1.5f), false);
		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// Scale down
		labelPrefab.transform.scaleTo (0.15f, new Vector3 (1f, 1f, 1f), false);

	}

	void ProcessShipSpecial (ActionSeqData seqData)
	{
		// Null data, a null active ship or a ship without a special does nothing.
		if (seqData == null || seqData.activeShip == null || seqData.activeShip.ship.special == null)
			return;

		int special_id = seqData.activeShip.ship.special.id;

		// Dispatch goes by the special's numeric id; ids 90, 147 and 150 share one handler, and
		// ids not listed here do nothing.
		switch (special_id) {
		case 112:
			ProcessBulletTime(seqData);
			break;
		case 113:
			ProcessHammerTime(seqData);
			break;
		case 114:
			ProcessEMPShockwave(seqData);
			break;
		case 115:
			ProcessStinger(seqData);
			break;
		case 119:
			ProcessDarkMatterCannon(seqData);
			break;
		case 120:
			ProcessBarrierRush(seqData);
			break;
		case 88:
			ProcessInfernoBombAttack(seqData);
			break;
		case 90:
		case 147:
		case 150:
			ProcessEmergencyRepair(seqData);
			break;
		case 91:
			ProcessRocketTyphoon(seqData);
			break;
		case 93:
			ProcessFullAuto(seqData);
			break;
		case 87:
			ProcessRubyRayAttack(seqData);
			break;
		case 92:
			ProcessBroadsideBarrage(seqData);
			break;
		case 94:
			ProcessMegaton(seqData);
			break;
		case 89:
			ProcessJuggernautRam(seqData);
			break;
		case 148:
			ProcessDefensiveMatrix(seqData);
			break;
		case 149:
			ProcessFireballCannon(seqData);
			break;
		case 152:
			ProcessEnergyBarrage(seqData);
			break;
		case 153:
			ProcessTimeOnTarget(seqData);
			break;
		case 139:
			ProcessAbduct (seqData);
			break;
		case 133:
			ProcessShieldOvercharge(seqData);
			break;
		case 132:
			ProcessSuperMassCannonAttack(seqData);
			break;
		case 185:
			processMeteorDrive(seqData);
			break;
		}
	}

	IEnumerator CameraOnShipFront(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
			yield break;

		float elapsedTime = 0f;
		float duration = 3f;
		// directionModifier flips the sideways offset, so the shot mirrors for enemy ships.
		int directionModifier = 1;
		if (!isTeam) {
			directionModifier = -1;
		}

		// Give some leeway for zoom in
		Vector3 initialPosition = c.go.transform.position;
		// The camera starts 2 units ahead of the ship and moves in to 1.5 units, with the same
		// sideways and upward offset, while it keeps looking at the ship's origin.
		initialPosition += c.go.transform.forward * 2;
		initialPosition += c.go.transform.right * 0.5f * directionModifier;
		initialPosition += c.go.transform.up * 0.5f;

		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * 1.5f;
		targetPosition += c.go.transform.right * 0.5f * directionModifier;
		targetPosition += c.go.transform.up * 0.5f;

		Vector3 lookAtPosition = c.go.transform.position;

		Camera.main.transform.position = initialPosition;
		Camera.main.transform.LookAt (lookAtPosition);

		Hashtable tweenArgs = new Hashtable ();
		tweenArgs.Add ("easeType", "linear");
		tweenArgs.Add ("position", targetPosition);
		tweenArgs.Add ("time", duration);
		tweenArgs.Add ("looktarget",lookAtPosition);
		tweenArgs.Add ("looktime",1f);

		// Any camera tween already running is stopped before the new MoveTo, so two moves never
		// fight over the camera.
		iTween.Stop (Camera.main.gameObject);
		iTween.MoveTo (Camera.main.gameObject, tweenArgs);

		// The caller resumes after 2 s while the 3 s camera tween is still running.
		while (elapsedTime < 2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator CameraOnShipTurrets(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
			yield break;

		float elapsedTime = 0f;
		float duration = 3.5f;
		int directionModifier = 1;
		if (!isTeam) {
			directionModifier = -1;
		}


		// The camera starts 1 unit to the side of the ship and drifts 0.5 units backward, looking
		// at a point 0.6 units ahead of the ship's origin.
		Vector3 initialPosition = c.go.transform.position;
		initialPosition += c.go.transform.forward * 0f;
		initialPosition += c.go.transform.right * 1f * directionModifier;
		initialPosition += c.go.transform.up * 0.5f;

		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * -0.5f;
		targetPosition += c.go.transform.right * 1f * directionModifier;
		targetPosition += c.go.transform.up * 0.5f;

		Vector3 lookAtPosition = c.go.transform.position;
		lookAtPosition += c.go.transform.forward * 0.6f;

		Camera.main.transform.position = initialPosition;
		Camera.main.transform.LookAt (lookAtPosition);

		Hashtable tweenArgs = new Hashtable ();
		tweenArgs.Add ("easeType", "linear");
		tweenArgs.Add ("position", targetPosition);
		tweenArgs.Add ("time", duration);
		tweenArgs.Add ("looktarget",lookAtPosition);
		tweenArgs.Add ("looktime", 0.5f);

		iTween.Stop (Camera.main.gameObject);
		iTween.MoveTo (Camera.main.gameObject, tweenArgs);

		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator CameraOnFighter(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
			yield break;

		float elapsedTime = 0f;
		float duration = 2.5f;
		int directionModifier = 1;
		if (!isTeam) {
			directionModifier = -1;
		}

		// The camera starts 25 units ahead of the ship and flies in to 2 units ahead, looking 1
		// unit in front of the ship.
		Vector3 cameraPosition = c.go.transform.position;
		cameraPosition += c.go.transform.forward * 25f;
		cameraPosition += c.go.transform.right * 1f * directionModifier;
		cameraPosition += c.go.transform.up * 1f;

		Vector3 cameraDestination = c.go.transform.position;
		cameraDestination += c.go.transform.forward * 2f;
		cameraDestination += c.go.transform.right * 1f * directionModifier;
		cameraDestination += c.go.transform.up * 1f;

		Vector3 cameraLookAt = c.go.transform.position;
		cameraLookAt += c.go.transform.forward * 1f;

		Camera.main.transform.position = cameraPosition;
		Camera.main.transform.LookAt (cameraLookAt);

		Hashtable tweenArgs = new Hashtable ();
		tweenArgs.Add ("easeType", "linear");
		tweenArgs.Add ("position", cameraDestination);
		tweenArgs.Add ("time", duration);
		tweenArgs.Add ("looktarget", cameraLookAt);
		tweenArgs.Add ("looktime", 0.5f);

		iTween.MoveTo (Camera.main.gameObject, tweenArgs);

		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator CameraOnMecha(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
			yield break;

		float elapsedTime = 0f;
		float duration = 1.2f;
		int directionModifier = 1;
		if (!isTeam) {
			directionModifier = -1;
		}

		bool hasPlayedSfx = false;

		// The mecha model is pitched by its cutscene offset, and the whole ship object is rolled
		// 40 degrees around its forward axis, mirrored for enemies.
		MechaPrefabScript mps = c.go.GetComponentInChildren<MechaPrefabScript> ();
		if (mps != null) {
			c.shipGo.transform.Rotate (mps.CutsceneRotationOffset.x, 0, 0);
		}

		c.go.transform.Rotate (Vector3.forward, -40f * directionModifier);

		MinigunBarrelSpin script = c.go.GetComponentInChildren<MinigunBarrelSpin> ();
		Animator anim = c.go.GetComponentInChildren<Animator> ();
		if (script != null) {
			script.isFiring = true;
		}

		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			// After 0.3 s the shooting animation turns on and the minigun sound plays once,
			// guarded by hasPlayedSfx.
			if (elapsedTime > 0.3f && anim != null) {
				anim.SetBool ("isShooting", true);
				if (!hasPlayedSfx) {
					AudioManager.current.play_sfx ("sfx_minigun_soft", false);
					hasPlayedSfx = true;
				}
			}
			if (elapsedTime > 1.2f && anim != null) {
				anim.SetBool ("isShooting", false);
			}
			yield return null;
		}

		// The barrel spin stops when the 1.2 s loop ends.
		if (script != null) {
			script.isFiring = false;
		}
	}

	public IEnumerator CameraOnReceiveDamage(ShipCombat c, bool isTeam = true)
	{
		if (c == null)
			yield break;

		float duration = 4f;

		int directionModifier = 1;
		if (!isTeam)
			directionModifier = -1;

		// The camera is 3 units to the side and 0.7 up, and slides from 0.2 ahead to 0.2 behind
		// the ship over 4 s.
		Vector3 cameraPosition = c.go.transform.position;
		cameraPosition += c.go.transform.forward * 0.2f;
		cameraPosition += c.go.transform.right * 3f * directionModifier;
		cameraPosition += c.go.transform.up * 0.7f;

		Vector3 cameraDestination = c.go.transform.position;
		cameraDestination += c.go.transform.forward * -0.2f;
		cameraDestination += c.go.transform.right * 3f * directionModifier;
		cameraDestination += c.go.transform.up * 0.7f;

		Vector3 cameraLookAt = c.go.transform.position;

		iTween.Stop (Camera.main.gameObject);

		Camera.main.transform.position = cameraPosition;
		Camera.main.transform.LookAt (cameraLookAt);

		var tweenArgs = new Hashtable ();
		tweenArgs.Add ("easeType", "linear");
		tweenArgs.Add ("position", cameraDestination);
		tweenArgs.Add ("time", duration);
		tweenArgs.Add ("looktarget", cameraLookAt);
		tweenArgs.Add ("looktime", 0.5f);
		// The coroutine ends right after starting the tween, so whoever yields on it goes on at
		// once while the camera keeps moving.
		iTween.MoveTo (Camera.main.gameObject, tweenArgs);
	}
}
