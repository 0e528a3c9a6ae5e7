using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One requirement row of the objective panel: its description, and either a tick once the
/// requirement is met or the progress as " (3 / 5)". ObjectivesSystemController pools and fills
/// the rows.
/// </summary>
public class ObjectiveItemPanel : MonoBehaviour
{
	public Text objectiveDescriptionLabel;
	public Text objectiveProgressLabel;
	public Image tickImage;
}
