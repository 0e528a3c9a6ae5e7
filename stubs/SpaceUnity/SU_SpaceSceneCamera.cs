// Stand-in for the SpaceUnity package's SU_SpaceSceneCamera, the camera that draws a space
// scene's backdrop. Nothing is drawn here: the component only carries its transform, which the
// sortie map turns as the map is panned.
using UnityEngine;

public class SU_SpaceSceneCamera : MonoBehaviour
{
}
