/*
 * A UI slot that shows one ship's level, class icon, sprite and a no-weapons marker, all read from
 * the ship field. Awake caches the slot's own Image and CanvasGroup, which both refresh methods
 * then use. RefreshEnemy hides the whole slot through alpha when there is no ship. Refresh instead
 * disables each widget and leaves the panel and alpha as they were.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleetManageShipIcon : MonoBehaviour
{
	public Image shipClassIcon;
    public RawImage shipSpriteImage;
    public long id;
	public PlayerShip ship;
	public bool isEquipped;
	public bool hasWeapons;
	public Text levelValue;
    public GameObject noWeaponsImage;

    public int row;
    public int col;
    public FleetManageShipIcon formationSlotHolderlink;
    public FleetManageShipIcon shiplink;

	/// <summary>
	/// Cached in Awake; Refresh turns it back on for a filled slot.
	/// </summary>
	private Image _panel;

	public CanvasGroup _canvasGroup;

	private void Awake()
	{
		_panel = gameObject.GetComponent<Image>();
		_canvasGroup = gameObject.GetComponent<CanvasGroup>();
	}

	public void RefreshEnemy()
	{
		// Alpha zero hides the slot but keeps its layout space and any old text or sprites.
		if (ship == null)
			_canvasGroup.alpha = 0;
		else
		{
			noWeaponsImage.SetActive(false);
			_canvasGroup.alpha = 1;

			if (levelValue)
			{
				levelValue.text = ship.level.ToString();
			}

			if (shipClassIcon)
			{
				if (ship.shipclass == null)
				{
					shipClassIcon.gameObject.SetActive(false);
				}
				else
				{
					shipClassIcon.gameObject.SetActive(true);
					// The library index is the class id minus one, so id 3 selects element 2. Ids
					// outside the library leave the current sprite unchanged.
					int iconInd = ship.shipclass.id-1;
					if (iconInd >= 0 && iconInd < CombinedExploreController.current.markerShipsClassIconsLibrary.Length)
						shipClassIcon.sprite = CombinedExploreController.current.markerShipsClassIconsLibrary[iconInd];
				}
			}

            // Loading runs as a coroutine, so the sprite can appear after this method returns. An
            // empty Icon skips loading and keeps the previous texture.
            if (ship.Icon != string.Empty && shipSpriteImage)
            {
                StartCoroutine(Utils.SetTextureAssetBundle(ship.Icon, shipSpriteImage, Utils.TextureType.Ship, true, false));
            }
		}
	}

	public void Refresh()
	{
		if (ship == null)
		{
			if (levelValue)
			{
				levelValue.text = string.Empty;
			}

			if(shipClassIcon)
                shipClassIcon.enabled = false;

            if (shipSpriteImage)
                shipSpriteImage.enabled = false;

            if (noWeaponsImage)
                noWeaponsImage.SetActive(false);
		} else {
			_panel.enabled = true;

			if(levelValue)
            {
                levelValue.enabled = true;
                levelValue.text = ship.level.ToString();
			}
			
            if (shipClassIcon)
			{
                shipClassIcon.enabled = true;
				
                if (ship.shipclass != null)
				{
					int iconInd = ship.shipclass.id-1;
					if (iconInd < CombinedExploreController.current.markerShipsClassIconsLibrary.Length)
						shipClassIcon.sprite = CombinedExploreController.current.markerShipsClassIconsLibrary[iconInd];
				}
			}

            if (ship.Icon != string.Empty && shipSpriteImage)
            {
                shipSpriteImage.enabled = true;
                StartCoroutine(Utils.SetTextureAssetBundle(ship.Icon, shipSpriteImage, Utils.TextureType.Ship, true, false));
            }

			// hasWeapons comes from this component, not from ship, so set it before calling
			// Refresh.
			if(hasWeapons)
			{
                noWeaponsImage.SetActive(false);
			} else {
                noWeaponsImage.SetActive(true);
            }

		}
	}
}
