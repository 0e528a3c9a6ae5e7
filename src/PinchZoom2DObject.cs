using UnityEngine;

public class PinchZoom2DObject : MonoBehaviour
{
	public UnityEngine.UI.ScrollRect scrollRect;
	public GameObject targetCamera;
	public float zoomSpeed = 0.5f;

	/// <summary>
	/// While two fingers are down the scroll rect is disabled so the pinch does not also pan it; it
	/// is re-enabled once the touch count changes.
	/// </summary>
	void Update ()
	{
		// If there are two touches on the device...
		if (Input.touchCount == 2)
		{
			if(scrollRect != null && scrollRect.enabled){
				scrollRect.enabled = false;
			}
			// Store both touches.
			Touch touchZero = Input.GetTouch (0);
			Touch touchOne = Input.GetTouch (1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			var newZ = targetCamera.transform.position.z;
			newZ -= deltaMagnitudeDiff * zoomSpeed;
			// Keeps z between -70 and 20; e.g. z 10 with a 40-pixel pinch in at speed 0.5 becomes
			// -10.
			newZ = Mathf.Clamp (newZ, -70f, 20f);
			// ... move the camera along z based on the change in distance between the touches.
			targetCamera.transform.position = new Vector3(0,0,newZ);
		} else if(scrollRect != null && !scrollRect.enabled){
			scrollRect.enabled = true;
		}
	}
}
