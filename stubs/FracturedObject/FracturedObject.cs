// Stand-in for the Ultimate Fracturing package's FracturedObject: a model pre-split into chunks
// that Explode throws apart. Nothing is drawn here, so exploding shows the chunks (the object's
// children) and says so; there is no physics to push them.
using UnityEngine;

public class FracturedObject : MonoBehaviour
{
	public bool exploded;

	public void Explode(Vector3 position, float force)
	{
		exploded = true;
		foreach (Transform chunk in transform) chunk.gameObject.SetActive(true);
		Debug.Log("FracturedObject.Explode: " + name + " at " + position + " with force " + force);
	}
}
