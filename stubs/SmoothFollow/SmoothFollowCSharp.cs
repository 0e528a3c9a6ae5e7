// Stand-in for the SmoothFollow camera script (C# version): each LateUpdate it keeps the camera
// behind its target at distance and height, easing the height and the turn by the dampings,
// and looks at the target. With no target it leaves the camera where it is.
using UnityEngine;

public class SmoothFollowCSharp : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;
	public float height = 5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;

	void LateUpdate()
	{
		if (target == null) return;
		float wantedAngle = target.eulerAngles.y;
		float wantedHeight = target.position.y + height;
		float angle = Mathf.Lerp(transform.eulerAngles.y, wantedAngle, Mathf.Clamp(rotationDamping * Time.deltaTime, 0f, 1f));
		float y = Mathf.Lerp(transform.position.y, wantedHeight, Mathf.Clamp(heightDamping * Time.deltaTime, 0f, 1f));
		Vector3 behind = Quaternion.Euler(new Vector3(0f, angle, 0f)) * Vector3.forward * distance;
		Vector3 p = target.position - behind;
		transform.position = new Vector3(p.x, y, p.z);
		transform.LookAt(target);
	}
}
