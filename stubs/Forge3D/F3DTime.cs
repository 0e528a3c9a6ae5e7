// Stand-in for Forge3D's F3DTime: the effect pack's clock component, which its effects read the
// time from. The scripts only add it to the camera; the engine's Time is the clock here.
using UnityEngine;

public class F3DTime : MonoBehaviour
{
}
