/*
 * Turns a camera parent's yaw by pointer drag. Press records the pointer's x and the starting yaw
 * and pauses the menu controller's camera rotation; drag sets yaw relative to those; release
 * resumes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MainMenuShipsCameraRotate : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public GameObject camera_parent;

	private bool button_down;
	private float start_position_x;
	private float start_rotation;

	
	private void Start()
	{
		button_down = false;
	}
	
	public void OnPointerDown(PointerEventData data)
	{
		button_down = true;
		start_position_x = data.position.x;
		start_rotation = camera_parent.transform.eulerAngles.y;
		MainMenuController.current.rotate_camera = false;


	}
	
	public void OnPointerUp(PointerEventData data)
	{
		button_down = false;
		MainMenuController.current.rotate_camera = true;
	}
	
	public void OnDrag ( PointerEventData data )
	{
		
		if(!button_down)
			return;
		
		// Five pixels per degree: dragging 50 pixels left gives 10, so yaw ends 10 degrees below
		// the start.
		float _amount = (start_position_x - data.position.x) / 5;
		
		Vector3 _new_angle = camera_parent.transform.eulerAngles;
		_new_angle.y = start_rotation - _amount;
		
		camera_parent.transform.eulerAngles = _new_angle;
	}

}
