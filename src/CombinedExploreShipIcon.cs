/*
 * Holds a ship's class icon and sprite image for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombinedExploreShipIcon : MonoBehaviour
{
    public Image shipClassIcon;
    public RawImage shipSpriteImage;
}
