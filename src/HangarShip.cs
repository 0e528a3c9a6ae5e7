using UnityEngine;

/// <summary>
/// Ship Items to Instantiate in Shipyard/thumbnail listing of ships
/// </summary>
public class HangarShip
{
    public Ship ship;                           //reference to ship data
    public ShipSkin skin;                       //reference to the ship skin data
    public long shipId;
    public GameObject shipIconObject;           //reference to this game object
    public HangarShipIcon shipIcon;             //reference to the ShipIcon monoBehaviour

    public bool owned;                          //set this on refreshShipListing
    public int playerShipSortLevel;             //used for sorting
    public int shipListIndex;                   //used for overall index of instantiated list, so that on spawning and dequeuing is on the right object

    //Reference Properties through Play ship or Skin
    public string Icon
    {
        get
        {
            // A skin's icon takes precedence over the ship's prefab name. With neither set, the
            // result is an empty string.
            if (skin != null)
                return skin.icon;
            else if (ship != null)
                return ship.shipPrefab;
            else
                return string.Empty;
        }
    }

}
