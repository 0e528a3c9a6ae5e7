/*
 * Sets up the space combat scene controller. Awake publishes the instance through the static
 * current field and starts the scene loader. Start resets the static end state and loads speed,
 * auto-play and camera settings. It then fills the special-ability lookup tables keyed by ship
 * skill id, builds two mecha weapons from inline JSON, and hides the end and action UI. Last, it
 * sets game_state to "init" and launches InitSpaceScene as a coroutine. InitPools registers object
 * pools for popup text, for every weapon effect carried by the ships in chars, and for a fixed
 * list of effect and ship prefabs, then fills them all with one Preload call. The public fields
 * are scene references, while the private fields hold per-combat state shared across the partial
 * class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

using PixelCrushers.DialogueSystem;
using UnityEngine.Events;

public partial class Combat2 : MonoBehaviour
{
	public const float DEFAULT_FOV = 45f;
	public const float DEFAULT_ORTHOGRAPHIC_SIZE = 5f;
	/// <summary>
	/// MAX_ROW and MAX_COL bound a formation layout of 3 × 3 = 9 cells per side.
	/// </summary>
	public const int MAX_ROW = 3;
	public const int MAX_COL = 3;
	public const float WEAPON_TRAVEL_DISTANCE = 10f; // in Unity units

    // min max combat speed
    private const float MIN_COMBAT_SPEED = 1f;
    /// <summary>
    /// Together with MIN_COMBAT_SPEED this bounds combat speed to the range 1 to 3. Both are
    /// private constants, so only this partial class reads them.
    /// </summary>
    private const float MAX_COMBAT_SPEED = 3f;

    /// <summary>
    /// Set in Awake to the most recently awakened instance, so other components can reach this
    /// controller from their own Start. Nothing in this class clears it when the scene unloads.
    /// </summary>
    public static Combat2 current;

    /// <summary>
    /// Static, so its value outlives the combat scene and can still be read after it unloads. Start
    /// resets it to empty so each combat begins with no end state left from the previous one.
    /// </summary>
    public static string combatEndState = string.Empty;

    // popup text colors
    public static Color32 PopupTextColorRedTop = new Color32(253, 58, 94, 255);
    public static Color32 PopupTextColorRedBottom = new Color32(255, 176, 187, 255);
    public static Color32 PopupTextColorOrangeTop = new Color32(255, 200, 1, 255);
    public static Color32 PopupTextColorOrangeBottom = new Color32(255, 251, 191, 255);
    public static Color32 PopupTextColorGreenTop = new Color32(9, 255, 183, 255);
    public static Color32 PopupTextColorGreenBottom = new Color32(181, 255, 233, 255);
    public static Color32 PopupTextColorGreyTop = new Color32(147, 147, 147, 255);
    public static Color32 PopupTextColorGreyBottom = new Color32(231, 231, 231, 255);
    public static Color32 PopupTextColorWhite = new Color32(255, 255, 255, 255);

    // damage type icon colors
    public static Color32 IconColorPhysical = new Color32(96, 219, 248, 255);
    public static Color32 IconColorEnergy = new Color32(255, 117, 142, 255);
    public static Color32 IconColorExplosive = new Color32(255, 237, 111, 255);

    // action bar colors
    public static Color32 ActionBarOrange = new Color32(255, 163, 0, 255);
    /// <summary>
    /// ActionBarRed has the same RGBA values as PopupTextColorRedTop (253, 58, 94, 255), so
    /// changing one does not change the other.
    /// </summary>
    public static Color32 ActionBarRed = new Color32(253, 58, 94, 255);

    // loading stage ended - 1 because Ui is loaded in Start, so it doesnt need to be "preloaded"
    private int sceneLoadingStage;

    // UI PANELS & GAMEOBJECTS ////////////////////////////////////////////////////////////
    public GameObject shipStatusPanel;
    public GameObject popupTextPanel;
    public CanvasGroup actionPanel;
    public GameObject basicAtkPanel;
    public GameObject ultiPanel;
    public GameObject defendPanel;
    public GameObject[] weaponPanels;
    public CanvasGroup endPanel;
    public Image fadeWhiteImage;
    public CanvasGroup optionsPanel;
    public Text combatSpeedLabel;
    public Image toggleAutoPlayIcoOn;
    public Image toggleAutoPlayIcoOff;
    public Text toggleCutsceneBtnLabel;
    public Text toggleActionTimerDisplayBtnLabel;
    public Text quitCombatBtnLabel;

    // timeline control
    private bool isShowingMoreOptions;

    // cutscene skipping flag
    private bool isSkipCutsceneFlg;
    private bool isAutoPlayFlg;
    private bool hasEndCombatTriggered;

    // INFO PANEL
    public CanvasGroup actionInfoPanel;
    public Text actionNameLabel;
    public Text actionDelayLabel;
    public Text actionCooldownLabel;
    public Text actionDelayText;
    public Text actionCooldownText;
    public Text actionDescriptionLabel;

    // target indicator game object ("reticle")
    public GameObject targetIndicator;

    // attack indicator gameobject
    private GameObject attackIndicator;
    private GameObject attackIndicatorEnemy;
    private float attackIndicatorAnimationOffset;
    private string JSON_anim_string;
    private JSONClass anim_data;

    // MECHA FORMATION WRAPPER
    public GameObject[] leftFormation;
    public GameObject[] rightFormation;

    // List of characters and pointer to active char
    private ShipCombat[] leftChars;
    private ShipCombat[] rightChars;
    private ShipCombat[] chars;
    /// <summary>
    /// totalCount, playerCount and enemyCount start at 0. InitPools walks chars by its Length, not
    /// by these counts.
    /// </summary>
    private int totalCount;
    private int playerCount;
    private int enemyCount;
    private int char_active;

    /// <summary>
    /// A string state tag that is null until Start sets it to "init", just before InitSpaceScene
    /// starts.
    /// </summary>
    private string game_state;
    // default cam position and rotation
    public Vector3 defaultCamPos;
    public Quaternion defaultCamRotation;
    public Vector3 defaultLookAt;
    // default zoom
    public float defaultFov;

    private SmoothFollowCSharp cameraFollowScript;
    private CameraSequence receiveDmgCamSeqGeneral;
    private CameraSequence receiveDmgCamSeqBattleship;
    private CameraSequence receiveDmgCamSeqCorvette;

    // formation grid
    private ShipCombat[,] leftFormationGrid;
    private ShipCombat[,] rightFormationGrid;

    // scene holder
    public GameObject spaceSceneHolder;

    //damage info
    public CanvasGroup damageInfoPanel;
    public GameObject[] allDamageInfoArray;
    public GameObject damageInfoResetPos;
    public GameObject[] damageInfoTweenPosArray;
    private int currentDamageInfoIndex;

    // monster special ability data dictionaries
    private Dictionary<int, string> HARDCODED_SHIP_SPECIAL_NAME;
    private Dictionary<int, float> HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME;
    private Dictionary<int, float> HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME;

    /// <summary>
    /// Lists are checked by membership. For example, id 94 is in IMPLEMENTED, REQUIRES_TARGETING,
    /// CAN_TARGET_SPECIFIC_SHIP and DEFAULT_TARGET_LOWEST_HP_ENEMY, while id 91 is only in
    /// IMPLEMENTED. List.Add does not reject duplicates, so adding an id twice just stores it
    /// twice.
    /// </summary>
    private List<int> HARDCODED_SHIP_SPECIAL_IMPLEMENTED;
    private List<int> HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING;
    private List<int> HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP;
    private List<int> HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY;
    private List<int> HARDCODED_SHIP_SPECIAL_IS_HEALING;

    // weapons
    private Weapon MechaPhysicalWeapon;
    /// <summary>
    /// Built in Start from inline JSON. InitPools does not walk these two weapons, but all of their
    /// prefabs also appear in its fxExtra list, so they still get pools.
    /// </summary>
    private Weapon MechaEnergyWeapon;

    // combat end panel
    private string combatKey;
    public CombatEndPanelUnityUI cep;

    // skill effect panel
    public GameObject SkillEffectPanel;
    public Text SkillEffectLabel;
    public Text SkillEffectText;

    // loading animation panel
    public GameObject LoadingAnimationPanel;
    public Text LoadingAnimationText;

    // laser line renderer for "lock on" effects
    private LineRenderer lr;
    private LineRenderer lrEnemy;

    // flag used for init delay
    private float combatStartDelay = 1f;

    // used for auto actions
    private List<ActionSeqData> queuedAutoAtkList = new List<ActionSeqData>();
    /// <summary>
    /// Both action queues are allocated at field initialization, so they exist before Awake runs.
    /// </summary>
    private List<ActionSeqData> queuedSpecialAtkList = new List<ActionSeqData>();
    private float firingDelay;

    // player combat flag
    private bool isAwaitingPlayerCommand;
    private bool isAwaitingBasicAtkCutscene;
    private bool isAwaitingSpecialAtkCutscene;

    private Vector3 cameraShakeAmount = new Vector3(0.5f, 0.5f, 0.5f);
    public bool interuptResetCameraCouroutine = true;

    public Animator MoreOptionsAnimator;

    private bool isShowingActionTimer = true;

    // dictionary to store UI that makes phone vibrate
    private Dictionary<string, Button> UIDictonary;

	// COMBAT TUTORIAL DATA ///////////////////////////////////////////
	private int combatTutorialProgress;
	public GameObject tutorialArrowPanel;
    /// <summary>
    /// Tutorial flags start false, so combat runs in normal mode unless other code sets them.
    /// </summary>
    private bool isCombatTutorial;
	private bool isCombatTutorial2;
	private bool isCombatTutorialBtnMode;

	// tutorial dialogue database
	public DialogueDatabase tutorialEn;
	public DialogueDatabase tutorialJp;
	public DialogueDatabase tutorialZhtw;

	// tutorial UnityAction to be called when text is finished
	private UnityAction tutorialClickAction;

    /// <summary>
    /// Unity runs Awake before Start on objects active at scene load, so setting current here lets
    /// other components use it in their Start. It also sets the loading stage to 0 and starts the
    /// scene loader at 0.1 progress.
    /// </summary>
    void Awake()
    {
        current = this;

        // initial loading progress
        sceneLoadingStage = 0;

        SceneLoaderController.Init(false);
        SceneLoaderController.ShowLoaderProgress(0.1f, false);
    }

    /// <summary>
    /// Runs once after Awake. Settings and camera sequences load first, then the special tables and
    /// mecha weapons, and then the UI is reset. Only after that are game_state set and
    /// InitSpaceScene started, so anything the coroutine reads from these fields is already filled.
    /// sceneLoadingStage goes from 0 to 1 at the very end.
    /// </summary>
    void Start()
    {
        // Reports a screen view named "Combat" through the analytics singleton before any combat
        // setup.
        SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Combat");

        combatEndState = string.Empty;

        // setup default not sleep
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        ResetScreenSleepTimeoutCoroutine();

		/// Load Combat2 specific settings /////////////////////////////////////////////
        // combat speed settings
		initCombatSpeed();
        initAutoPlaySettings();

        // camera sequences
        InitCameraSequences();

        // Tables are created fresh on each Start. Each of the 24 ids below gets a name, a cast
        // time and a cooldown and is added to IMPLEMENTED; the other lists are set per id.
        HARDCODED_SHIP_SPECIAL_NAME = new Dictionary<int, string>();
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME = new Dictionary<int, float>();
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME = new Dictionary<int, float> ();
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED = new List<int>();
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING = new List<int>();
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP = new List<int>();
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY = new List<int>();
        HARDCODED_SHIP_SPECIAL_IS_HEALING = new List<int> ();

        // Hardcoded for shin arunei (one time implementation)
        HARDCODED_SHIP_SPECIAL_NAME.Add(88, "Inferno Bomb");
        // Id 88 casts at once (0) with cooldown 2 and is in all three targeting lists, including
        // the lowest-HP default.
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(88, 0f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(88, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(88);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(88);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(88);
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(88);

        // Hardcoded for health recover ray - 90
        HARDCODED_SHIP_SPECIAL_NAME.Add(90, "Reconstruct Ray");
        // Ids 90 and 147 share the display name "Reconstruct Ray", the same cast time 0.5,
        // cooldown 2 and flags (healing, targeting, specific ship). Only the id tells them apart.
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(90, 0.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(90, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(90);
        HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(90);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(90);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(90);

        // Hardcoded for missile targed attack - 91
        HARDCODED_SHIP_SPECIAL_NAME.Add(91, "Rocket Typhoon");
        // Id 91 is implemented but in no targeting or healing list.
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(91, 1.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(91, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(91);

        // Hardcoded for minigun random target attack - 93
        HARDCODED_SHIP_SPECIAL_NAME.Add(93, "Full Auto");
        // Cast time 3 is the largest in the table. Cooldown 3 is also the maximum, shared with ids
        // 139, 94, 132 and 185.
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(93, 3f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(93, 3f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(93);

        // Hardcoded for ram damage buff attack - 120
        HARDCODED_SHIP_SPECIAL_NAME.Add(120, "Barrier Rush");
        // Id 120 requires targeting but is not in CAN_TARGET_SPECIFIC_SHIP.
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(120, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(120, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(120);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(120);

        // Hardcoded for Plasma Laser - 87
        HARDCODED_SHIP_SPECIAL_NAME.Add(87, "Ruby Ray");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(87, 1.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(87, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(87);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(87);

        // Hardcoded for Abduct Beam - 139
        HARDCODED_SHIP_SPECIAL_NAME.Add(139, "Abduct");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(139, 0f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(139, 3f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(139);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(139);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(139);

        // Hardcoded for Shield Overcharge - 133
        HARDCODED_SHIP_SPECIAL_NAME.Add(133, "Shield Overcharge");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(133, 0f);
        // Id 133 is only in IMPLEMENTED, with no cast delay.
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(133, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(133);

        // Hardcoded for Broadside Barrage - 92
        HARDCODED_SHIP_SPECIAL_NAME.Add(92, "Broadside Barrage");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(92, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(92, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(92);

        // Hardcoded for Planet Buster - 94
        HARDCODED_SHIP_SPECIAL_NAME.Add(94, "Planet Buster");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(94, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(94, 3f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(94);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(94);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(94);
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(94);

        // Hardcoded for Juggernaut Ram - 89
        HARDCODED_SHIP_SPECIAL_NAME.Add(89, "Juggernaut Ram");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(89, 1.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(89, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(89);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(89);

        // Hardcoded for Bullet Hell - 112
        HARDCODED_SHIP_SPECIAL_NAME.Add(112, "Bullet Hell");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(112, 0f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(112, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(112);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(112);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(112);
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(112);

        // Hardcoded for Siege Cannon - 113
        HARDCODED_SHIP_SPECIAL_NAME.Add(113, "Siege Cannon");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(113, 1.5f);
        // Siege Cannon is the only entry whose cooldown (1) is shorter than its cast time (1.5).
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(113, 1f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(113);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(113);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(113);
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(113);

        // Hardcoded for Super Mass Cannon - 132
        HARDCODED_SHIP_SPECIAL_NAME.Add(132, "Super Mass Cannon");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(132, 1.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(132, 3f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(132);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(132);

        // Hardcoded for EMP Shockwave - 114
        HARDCODED_SHIP_SPECIAL_NAME.Add(114, "EMP Shockwave");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(114, 1f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(114, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(114);

        // Hardcoded for Dark Matter Cannons - 119
        HARDCODED_SHIP_SPECIAL_NAME.Add(119, "Dark Matter Cannons");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(119, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(119, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(119);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(119);

        // Hardcoded for Stinger - 115
        HARDCODED_SHIP_SPECIAL_NAME.Add(115, "Stinger");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(115, 0f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(115, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(115);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(115);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(115);
        HARDCODED_SHIP_SPECIAL_DEFAULT_TARGET_LOWEST_HP_ENEMY.Add(115);

        // Hardcoded for Plasma Wave Cannon - 149
        HARDCODED_SHIP_SPECIAL_NAME.Add(149, "Plasma Wave Cannon");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(149, 1.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(149, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(149);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(149);

        // Hardcoded for Defensive Matrix - 148
        HARDCODED_SHIP_SPECIAL_NAME.Add(148, "Defensive Matrix");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(148, 1f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(148, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(148);

        // Hardcoded for Reconstruct Ray (Healing) - 147
        HARDCODED_SHIP_SPECIAL_NAME.Add(147, "Reconstruct Ray");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(147, 0.5f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(147, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(147);
        HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(147);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(147);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(147);

        // Hardcoded for Repair Ray - 150
        HARDCODED_SHIP_SPECIAL_NAME.Add(150, "Repair Ray");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(150, 0.5f);
        // Repair Ray shares the lowest cooldown in the table (1) with id 113. It is one of three
        // healing ids, with 90 and 147, and none of the three uses the lowest-HP default target.
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(150, 1f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(150);
        HARDCODED_SHIP_SPECIAL_IS_HEALING.Add(150);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(150);
        HARDCODED_SHIP_SPECIAL_CAN_TARGET_SPECIFIC_SHIP.Add(150);

        // Hardcoded for Energy Barrage - 152
        HARDCODED_SHIP_SPECIAL_NAME.Add(152, "Energy Barrage");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(152, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(152, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(152);

        // Hardcoded for Space Strike - 153
        HARDCODED_SHIP_SPECIAL_NAME.Add(153, "Space Strike");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(153, 2f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(153, 2f);
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(153);
        HARDCODED_SHIP_SPECIAL_REQUIRES_TARGETING.Add(153);

        // Hardcoded for Blade Breaker - 185
        HARDCODED_SHIP_SPECIAL_NAME.Add(185, "Blade Breaker");
        HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME.Add(185, 0f);
        HARDCODED_SHIP_SPECIAL_REQ_COOLDOWN_TIME.Add(185, 3f);
        // Id 185 is only in IMPLEMENTED, like 133, 91, 93, 92, 114, 148 and 152.
        HARDCODED_SHIP_SPECIAL_IMPLEMENTED.Add(185);

        // weapons init
        string weaponPhysicalJSON = "{\"DamageType\":1,\"Density\":1,\"TotalShot\":15,\"DelayTime\":0.05,\"TravelTime\":0.5,\"PrefabOnshoot\":\"fx_MiningunMuzzleFlash\",\"PrefabWeapon\":\"fx_CannonProjectile2\",\"PrefabExplosion\":\"fx_Explosion3\",\"SfxWeapon\":\"\",\"SfxExplosion\":\"explosion\"}";
        string weaponEnergyJSON = "{\"DamageType\":2,\"Density\":1,\"TotalShot\":15,\"DelayTime\":0.05,\"TravelTime\":0.5,\"PrefabOnshoot\":\"fx_MiningunMuzzleFlash\",\"PrefabWeapon\":\"fx_SingleRedLaser\",\"PrefabExplosion\":\"fx_RedSparksExplosionShort\",\"SfxWeapon\":\"\",\"SfxExplosion\":\"explosion\"}";

        JSONNode physicalNode = JSON.Parse(weaponPhysicalJSON);
        JSONNode energyNode = JSON.Parse(weaponEnergyJSON);

        // Each weapon is constructed first and then given its parsed node through init.
        MechaPhysicalWeapon = new Weapon();
        MechaPhysicalWeapon.init(physicalNode);

        MechaEnergyWeapon = new Weapon();
        MechaEnergyWeapon.init(energyNode);

        // init UI 
        ResetDamageInfoPanel();
		// The end panel is passed to Utils.HideCanvasGroup and also deactivated. Showing it later
		// needs SetActive(true) as well as undoing the canvas group hiding.
		Utils.HideCanvasGroup(endPanel);
        endPanel.gameObject.SetActive(false);

        initUITranslations();

		// After this, game_state becomes "init" and InitSpaceScene starts. Unity runs a coroutine
		// body synchronously up to its first yield, so that part still sees sceneLoadingStage at
		// 0. The increment to 1 comes only after StartCoroutine returns.
		ShowActionUI (false);

        // set initial game state
        game_state = "init";

        // init scene testing
		StartCoroutine(InitSpaceScene());

        // current progress = 1
        sceneLoadingStage++;
    }

    /// <summary>
    /// Registers pools with PoolManager and then preloads them all in one call. It reads chars, so
    /// it can only run once chars is filled. Each shipWeapons entry must hold a Weapon, because the
    /// result of the as-cast is dereferenced directly. Every pool uses LimitReachedAction.Recycle,
    /// and each AddPool result is null-checked before its settings are applied.
    /// </summary>
    private void InitPools()
    {
        // cannon popping text bubble
        PoolManager.ObjectPool popupText = PoolManager.Pool.AddPool("PopupTextUnityUI", (GameObject)Resources.Load("GUI/PopupTextUnityUI"));
        if (popupText != null)
        {
            // Popup text is sized so the initial size equals the cap of 20; a 21st simultaneous
            // request hits the limit.
            popupText.MaxInstances = 20;
            popupText.InitialPoolSize = 20;
            popupText.AllowReparenting = true;
            popupText.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // preload for weapon prefabs
        for (int i = 0; i < chars.Length; i++) {

            ShipCombat shipCombat = chars[i];

            List<PlayerInventory> weapons = shipCombat.shipWeapons;
            for (int j = 0; j < weapons.Count; j++) {
                PlayerInventory inv = weapons[j];

                Weapon w = inv.item as Weapon;

                // Each of the three prefab names is pooled only when non-null and non-empty,
                // loaded from Resources under FX/. For example, PrefabExplosion "fx_Explosion3"
                // loads FX/fx_Explosion3 under the pool key "fx_Explosion3". Ships sharing a
                // weapon prefab call AddPool with the same name again.
                if (w.prefabExplosion != null && w.prefabExplosion != string.Empty) {
                    PoolManager.ObjectPool explosion = PoolManager.Pool.AddPool(w.prefabExplosion, (GameObject)Resources.Load("FX/" + w.prefabExplosion));
                    if (explosion != null)
                    {
                        // Weapon effect pools start with 30 instances and cap at 100.
                        explosion.MaxInstances = 100;
                        explosion.InitialPoolSize = 30;
                        explosion.AllowReparenting = true;
                        explosion.LimitReached = PoolManager.LimitReachedAction.Recycle;
                    }
                }

                if (w.prefabOnshoot != null && w.prefabOnshoot != string.Empty) {
                    PoolManager.ObjectPool onshoot = PoolManager.Pool.AddPool(w.prefabOnshoot, (GameObject)Resources.Load("FX/" + w.prefabOnshoot));
                    if (onshoot != null)
                    {
                        onshoot.MaxInstances = 100;
                        onshoot.InitialPoolSize = 30;
                        onshoot.AllowReparenting = true;
                        onshoot.LimitReached = PoolManager.LimitReachedAction.Recycle;
                    }
                }

                if (w.prefabWeapon != null && w.prefabWeapon != string.Empty) {
                    PoolManager.ObjectPool weapon = PoolManager.Pool.AddPool(w.prefabWeapon, (GameObject)Resources.Load("FX/" + w.prefabWeapon));
                    if (weapon != null)
                    {
                        weapon.MaxInstances = 100;
                        weapon.InitialPoolSize = 30;
                        weapon.AllowReparenting = true;
                        weapon.LimitReached = PoolManager.LimitReachedAction.Recycle;
                    }
                }

            } // for (int j = 0; j < weapons.Count; j++) 

        } // for (int i = 0; i < chars.Length; i++) 

        // cut scene engine for warp
        PoolManager.ObjectPool fxOut = PoolManager.Pool.AddPool("fx_WarpJumpOut_blue_linear", (GameObject)Resources.Load("FX/fx_WarpJumpOut_blue_linear"));
        // The warp effect pool is small, with 5 instances allocated up front to match its cap.
        if (fxOut != null)
        {
            fxOut.MaxInstances = 5;
            fxOut.InitialPoolSize = 5;
            fxOut.AllowReparenting = true;
            fxOut.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // death explosion
        PoolManager.ObjectPool deathExplosion = PoolManager.Pool.AddPool("Explosions/Death_Explosion", (GameObject)Resources.Load("FX/Explosions/Death_Explosion"));
        // The pool key keeps the "Explosions/" subfolder, so spawning must use the full relative
        // name, not just "Death_Explosion".
        if (deathExplosion != null)
        {
            deathExplosion.MaxInstances = 10;
            deathExplosion.InitialPoolSize = 10;
            deathExplosion.AllowReparenting = true;
            deathExplosion.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // extra
        List<string> fxExtra = new List<string>();
        // Names are relative to Resources/FX. Entries such as "Engine/fx_BlueThruster" and
        // "Shield/ShieldOverCharge" carry a subfolder, which also becomes part of their pool key.
        // The list also repeats the mecha weapon prefabs from Start, so those have pools even
        // though no ship in chars lists them.
        fxExtra.Add("Engine/fx_BlueThruster");
        fxExtra.Add("fx_Fireball2");
        fxExtra.Add("fx_ChainExplosion");
        fxExtra.Add("fx_LaserOnShootGreen");
        fxExtra.Add("fx_BlueLaserFire");

        fxExtra.Add("fx_GreenHealBeam");
        fxExtra.Add("fx_BlueHealBeam");
        fxExtra.Add("fx_HealParticles");
        fxExtra.Add("fx_HealParticlesBlue");

        fxExtra.Add("fx_Missile2");
        fxExtra.Add("fx_Explosion1");

        fxExtra.Add("fx_CannonFire1");
        fxExtra.Add("fx_CannonFire2");
        fxExtra.Add("fx_MiningunMuzzleFlash");
        fxExtra.Add("fx_CannonProjectile");
        fxExtra.Add("fx_CannonProjectile2");
        fxExtra.Add("fx_Explosion3");

        // new skills
        fxExtra.Add("fx_FireRamShield");
        fxExtra.Add("fx_LaserChargingRed");
        fxExtra.Add("fx_RedLaserFire2");
        fxExtra.Add("fx_RubyRay");
        fxExtra.Add("fx_RubyRayLight");
        fxExtra.Add("fx_RedSparksExplosion");
        fxExtra.Add("fx_UfoSpecial");
        fxExtra.Add("Shield/ShieldOverCharge");
        fxExtra.Add("Shield/Defensive Matrix");

        // new skills 2
        fxExtra.Add("fx_MissileMegaton");
        fxExtra.Add("fx_MissileMegatonExplosion");
        fxExtra.Add("fx_SingleRedLaser");
        fxExtra.Add("fx_RedSparksExplosionShort");

        fxExtra.Add("fx_Firebolt");
        fxExtra.Add("fx_OrangeParticlesCharging");
        fxExtra.Add("fx_SuperMassCannon_shoot");
        fxExtra.Add("fx_SuperMassCannon_Projectile");
        fxExtra.Add("fx_SuperMassCannon_explosion");

        fxExtra.Add("fx_Chargeup");

        fxExtra.Add("fx_RedFireball");
        fxExtra.Add("fx_RedFireballExplosion");

        // new skills 3
        fxExtra.Add("fx_FireLance_start");
        fxExtra.Add("fx_FireLance");
        fxExtra.Add("fx_Firelance_Explosion");

        fxExtra.Add("fx_OrangeSparksExplosionShort");

        // Empty names are skipped. Every pool made in this loop gets 30 initial and 100 maximum
        // instances.
        for (int i = 0; i < fxExtra.Count; i++) {

            if (fxExtra[i] == string.Empty)
                continue;

            PoolManager.ObjectPool template = PoolManager.Pool.AddPool(fxExtra[i], (GameObject)Resources.Load("FX/" + fxExtra[i]));
            if (template != null)
            {
                template.MaxInstances = 100;
                template.InitialPoolSize = 30;
                template.AllowReparenting = true;
                template.LimitReached = PoolManager.LimitReachedAction.Recycle;
            }
        }

        // preload Moloch bombers for multi hit skills
        PoolManager.ObjectPool molochBomber = PoolManager.Pool.AddPool("MolochHeavyBomber", (GameObject)Resources.Load("Ships/MolochHeavyBomber"));
        // Loaded from Resources/Ships, not from FX. All 16 instances are allocated up front to
        // match the cap.
        if (molochBomber != null) {
            molochBomber.MaxInstances = 16;
            molochBomber.InitialPoolSize = 16;
            molochBomber.AllowReparenting = true;
            molochBomber.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // multi hit skill
        PoolManager.ObjectPool fx_PlasmaLaser = PoolManager.Pool.AddPool("fx_CannonProjectile3", (GameObject)Resources.Load("FX/fx_CannonProjectile3"));
        // InitialPoolSize is 64 against MaxInstances of 80, leaving a gap of 16 instances between
        // preload and the limit.
        if (fx_PlasmaLaser != null) {
            fx_PlasmaLaser.MaxInstances = 80;
            fx_PlasmaLaser.InitialPoolSize = 64;
            fx_PlasmaLaser.AllowReparenting = true;
            fx_PlasmaLaser.LimitReached = PoolManager.LimitReachedAction.Recycle;
        }

        // Preload runs once, after every AddPool above, so all pools, including the per-ship
        // weapon pools, are filled in one pass. A pool added after this call is not covered by
        // this preload.
        PoolManager.Pool.Preload();
	}
}
