using UnityEngine;

/// <summary>
/// One camera move of a combat cutscene, in the local space of the ship it films (x mirrored for
/// the enemy side, see Combat2.ConvertCameraSequenceVector): the camera starts at
/// cameraStartPosition and moves over duration seconds to cameraEndPosition, through
/// listOfWayPoints when isUsingPath, looking at cameraLookAtPosition (all the way when
/// alwaysLookAt). The sequence that plays it waits minDuration seconds before going on.
/// </summary>
public class CameraSequence
{
	public Vector3 cameraStartPosition;
	public Vector3 cameraLookAtPosition;
	public Vector3 cameraEndPosition;
	public Vector3[] listOfWayPoints;
	public bool alwaysLookAt;
	public bool isUsingPath;
	public float duration;
	public float minDuration;
}
