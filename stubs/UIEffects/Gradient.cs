// Stand-in for the UI gradient effect script (a vertex-colour effect on a Text): it keeps the
// top and bottom colours it is given; nothing is drawn here.
using UnityEngine;

public class Gradient : MonoBehaviour
{
	public Color32 vertex1 = new Color32(255, 255, 255, 255);
	public Color32 vertex2 = new Color32(255, 255, 255, 255);
}
