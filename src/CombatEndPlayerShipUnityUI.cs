/*
 * Holds Inspector-assigned references to crew images, a ship image, a health slider and a name
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatEndPlayerShipUnityUI : MonoBehaviour
{
    public RawImage[] sprtCrew;
    public RawImage sprtShip;
    public Slider hpBar;
    public Text shipName;
}
