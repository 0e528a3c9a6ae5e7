using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Icon of the power-up panel: the target being powered up, or one stored entry that can be fed
/// to it. A click on a feed icon selects or deselects it; the target's icon ignores clicks.
/// </summary>
public class PowerupIcon : MonoBehaviour, IPointerClickHandler
{
	public RawImage iconImage;
	public Text levelLabel;
	public GameObject hightlightImage;

	[System.NonSerialized]
	public PlayerInventory inventory;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (inventory == null || PowerupController.current == null)
			return;

		PowerupController.current.SelectFeedItem(this);
	}
}
