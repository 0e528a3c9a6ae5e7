/*
 * Holds two nested enums, Controller and Type, each with None as its first value.
 */
using SimpleJSON;
using System;

public class ItemSort
{
    public ItemSort()
    {
    }

    public enum Controller
    {
        None,
        ShipyardInventory,
        Storage,
        Powerup
    }
    
    public enum Type
    {
        None,
        Level,
        Rarity
    }
}
