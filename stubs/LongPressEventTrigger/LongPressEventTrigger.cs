// Stand-in for the long-press event trigger UI script. There is no touch screen here, so it never
// fires; the scripts only switch it off.
using UnityEngine;

public class LongPressEventTrigger : MonoBehaviour
{
}
