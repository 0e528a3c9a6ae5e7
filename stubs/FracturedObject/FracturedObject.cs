// Stand-in for the Ultimate Fracturing package's FracturedObject: a model pre-split into chunks
// that Explode throws apart. Nothing is drawn and there is no physics here, so exploding only
// says so.
using UnityEngine;

public class FracturedObject : MonoBehaviour
{
	public void Explode(Vector3 position, float force)
	{
		Debug.Log("FracturedObject.Explode: " + name + " at " + position + " with force " + force);
	}
}
