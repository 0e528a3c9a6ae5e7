// Stand-in for the long-press event trigger UI script: holding a pointer down on the object for
// durationThreshold seconds invokes onLongPress. There is no touch screen here, so it only keeps
// its settings; a disabled trigger never fires.
using UnityEngine;
using UnityEngine.Events;

public class LongPressEventTrigger : MonoBehaviour
{
	public float durationThreshold = 1f;
	public UnityEvent onLongPress = new UnityEvent();
}
