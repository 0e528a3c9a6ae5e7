// Stand-in for the long-press event trigger UI script: a touch held on its object for the
// threshold calls the listeners of onLongPress, which the icon prefabs wire.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public float durationThreshold = 1f;
	public UnityEvent onLongPress = new UnityEvent();

	bool pressed;
	float pressedAt;

	public void OnPointerDown(PointerEventData eventData)
	{
		pressed = true;
		pressedAt = Time.realtimeSinceStartup;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		pressed = false;
	}

	void Update()
	{
		if (pressed && Time.realtimeSinceStartup - pressedAt >= durationThreshold) {
			pressed = false;
			onLongPress.Invoke();
		}
	}
}
