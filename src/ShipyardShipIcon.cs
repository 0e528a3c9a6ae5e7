/*
 * Maps ship base stats onto vertex distances from 0.1 to 1.0 for the shipyard's stats hexagon, and
 * turns a click on a shipyard icon into ShipyardController.SelectShipByIndex with the list index
 * the icon stores.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System;

public static class ShipStatsHexUtil
{
    /// <summary>
    /// Clamps to the range 1 to 10 and divides by 10: GetHP(7000) gives 1 + 2000/1000 = 3, so 0.3,
    /// and any HP at or below 5000 gives 0.1.
    /// </summary>
    private static float NormalizeVal(float val)
    {
        if (val > 10f) val = 10.0f;
        if (val < 1f) val = 1f;
        val = val / 10f;

        return val;
    }

    public static float GetHP(float baseHP)
    {
        return NormalizeVal(1 + (baseHP - 5000) / 1000);
    }

    public static float GetATK(float crit)
    {
        return NormalizeVal(1 + crit / 0.05f);
    }

    public static float GetDEF(float armor, float resist)
    {
        return NormalizeVal(1 + (armor + resist) / 2);
    }

    public static float GetEVA(float evade)
    {
        return NormalizeVal(1 + (evade + 0.3f) / 0.1f);
    }

    public static float GetSPD(float speed)
    {
        return NormalizeVal(1 + (speed - 100f) / 10);
    }

    public static float GetPWR(float power)
    {
        return NormalizeVal(1 + (power - 25f) / 5);
    }

    public enum HEX_STAT_TYPE { SPD, PWR, EVA, DEF, HP, ATK };

}


/// <summary>
/// used by the instantiated ship gameobject.
/// icon should reference a gameobject folder  eg. ship_katana_bravo
/// </summary>
public class ShipyardShipIcon : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    //Index
    public int shipIndex;                   //set on ShipyardController.HandleImageLoading()

    //UI
    public Image shipClassIcon;
    public RawImage shipRawImage;           //initialize on image loading (call back funtoin)
    public Image highlightImage;
    public Image tickImage;

    /// <summary>
    /// Plays the click sound and selects the ship at this icon's position in the ordered list.
    /// </summary>
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        ShipyardController.current.SelectShipByIndex(shipIndex);
    }
}
