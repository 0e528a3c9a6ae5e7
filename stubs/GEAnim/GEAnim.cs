// Stand-in for the GUI animation package's GEAnim component, which slides and scales panels in.
// Nothing is drawn here: the panel simply shows at its place.
using UnityEngine;

public class GEAnim : MonoBehaviour
{
	public void MoveIn()
	{
		gameObject.SetActive(true);
	}

	public void Anim_In_Scale()
	{
		gameObject.SetActive(true);
	}
}
