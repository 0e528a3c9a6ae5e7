/*
 * Spins rotateObject about its local Y axis with iTween, also when G is released; each StartRotate
 * cancels a running tween and resets the rotation first, so repeated calls restart from identity.
 * numOfRevolution counts full turns: 2 with spinDuration 1 gives two turns in one second at
 * constant speed.
 */
using System.Collections;
using UnityEngine;

public class RayStormOnHitHelper : MonoBehaviour {
	
	public GameObject rotateObject;
	public float numOfRevolution;
	public float spinDuration;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp(KeyCode.G)) {
			StartRotate();
		}
	}

	public void StartRotate() {
		if (rotateObject == null) {
			return;
		}
		
		iTween.Stop(rotateObject);
		
		rotateObject.transform.localRotation = Quaternion.identity;
		
		// Rotation
		Vector3 rotation = new Vector3(0f, numOfRevolution, 0f);
		Hashtable iTweenArgs = new Hashtable();
		iTweenArgs.Add("amount", rotation);
		iTweenArgs.Add("easeType", "linear");
		iTweenArgs.Add("time", spinDuration);

		iTween.RotateBy(rotateObject, iTweenArgs);
	}
}
