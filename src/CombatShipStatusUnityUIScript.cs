/*
 * Places a per-ship status overlay over its ship on screen and switches which crew frame and
 * action icons it shows. Each LateUpdate projects the ship's world position into screen pixels and
 * moves this transform there. That needs both a main camera and the ship; if either is missing,
 * the overlay stays where it was. SetupTeam and DisplayActionIcon only toggle child objects, so
 * they can be called in any order once the image references are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatShipStatusUnityUIScript : MonoBehaviour
{
    public RawImage CrewImg;
    public Image TeamCrewImgBG;
    public Image TeamCrewImgOverlay;
    public Image EnemyCrewImgBG;
    public Image EnemyCrewImgOverlay;
    public Slider HpBar;
    public Slider ShieldBar;
    public Slider ActionBar;
    public GameObject UpArrow;
    public GameObject DownArrow;
    public Text CountdownLabel;
    public RawImage ActionIcon;
    public Image DefIcon;
    public Image AtkIcon;
    public GameObject CrewDialogue;
    public Text CrewDialogueLabel;
    public Image NextTurnIndicator;
    public Text NextTurnIndicatorLabel;
    public GameObject ship;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void LateUpdate()
    {
        // This runs in LateUpdate so the ship has already moved this frame before the overlay
        // follows it.
        if (Camera.main != null && ship != null)
        {
            // WorldToScreenPoint returns pixel coordinates, with z holding depth from the camera,
            // so this position matches the ship only when the overlay sits in a canvas measured in
            // screen pixels.
            this.transform.position = Camera.main.WorldToScreenPoint(ship.transform.position);
        }
    }

    /// <summary>
    /// Exactly one side's background and overlay pair stays active: true shows the team frame,
    /// false shows the enemy frame.
    /// </summary>
    public void SetupTeam(bool isTeam)
    {
        if (isTeam)
        {
            TeamCrewImgBG.gameObject.SetActive(true);
            TeamCrewImgOverlay.gameObject.SetActive(true);
            EnemyCrewImgBG.gameObject.SetActive(false);
            EnemyCrewImgOverlay.gameObject.SetActive(false);
        }
        else
        {
            TeamCrewImgBG.gameObject.SetActive(false);
            TeamCrewImgOverlay.gameObject.SetActive(false);
            EnemyCrewImgBG.gameObject.SetActive(true);
            EnemyCrewImgOverlay.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Every branch hides DefIcon and AtkIcon. Only ShipSpecial turns ActionIcon on, so BasicAtk,
    /// Defend, ActionCooldown and None all leave the three icons hidden.
    /// </summary>
    public void DisplayActionIcon(CombatUtil.QueuedActionType type)
    {
        switch (type)
        {
            case CombatUtil.QueuedActionType.BasicAtk:
                ActionIcon.gameObject.SetActive(false);
                DefIcon.gameObject.SetActive(false);
                AtkIcon.gameObject.SetActive(false);
                break;
            case CombatUtil.QueuedActionType.Defend:
                ActionIcon.gameObject.SetActive(false);
                DefIcon.gameObject.SetActive(false);
                AtkIcon.gameObject.SetActive(false);
                break;
            case CombatUtil.QueuedActionType.ShipSpecial:
                ActionIcon.gameObject.SetActive(true);
                DefIcon.gameObject.SetActive(false);
                AtkIcon.gameObject.SetActive(false);
                break;
            default:
                ActionIcon.gameObject.SetActive(false);
                DefIcon.gameObject.SetActive(false);
                AtkIcon.gameObject.SetActive(false);
                break;
        }
    }
}
