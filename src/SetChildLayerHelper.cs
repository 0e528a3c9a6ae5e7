using UnityEngine;

/// <summary>
/// Puts an object and everything below it on the named layer when it starts, so a model made for
/// the 3D scene is drawn by the camera of that layer (the sortie map's flagship on "UI").
/// </summary>
public class SetChildLayerHelper : MonoBehaviour
{
	public string layerName;

	void Start()
	{
		int layer = LayerMask.NameToLayer(layerName);
		foreach (Transform t in GetComponentsInChildren<Transform>(true)) {
			t.gameObject.layer = layer;
		}
	}
}
