using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the combat damage info panel: the icon and name of the weapon or special, the
/// damage it did and a word on how it hit (hit, critical, glancing, miss).
/// </summary>
public class DamageInfoUnityUIScript : MonoBehaviour
{
	public RawImage iconTextureSprite;
	public Text nameLabel;
	public Text damageLabel;
	public Text extraInfoLabel;
}
