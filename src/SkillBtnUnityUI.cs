using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One action button of the combat action bar (basic attack, special, defend, or a weapon): its
/// button, the icon, the overlays for selected, ready and cooling down, the cooldown and accuracy
/// labels, and the arrows telling whether the weapon is strong or weak against the target.
/// Combat2 sets them; the button's click is wired to Combat2 in the scene.
/// </summary>
public class SkillBtnUnityUI : MonoBehaviour
{
	public Button btn;
	public RawImage iconSprite;
	public Image activeOverlay;
	public Image readyOverlay;
	public Image cooldownOverlay;
	public Text cooldownLabel;
	public Text accuracyLabel;
	public GameObject upArrow;
	public GameObject downArrow;
}
