using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of a crew member's details: a skill's name, level and description.
/// </summary>
public class CrewSkillIcon : MonoBehaviour
{
	public Skill skill;
	public Text nameText;
	public Text lvText;
	public Text descText;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
