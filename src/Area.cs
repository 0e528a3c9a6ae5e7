/*
 * Holds one map area read from a JSON node. init fills the id, name, minimum level, position and
 * sprite name, and assigns each one only when its key passes the null check.
 */
using UnityEngine;
using System.Collections.Generic;

public class Area
{
    public int id;
    public string name;
    public int minLevel;
    public int posX;
    public int posY;
    public string spriteName;
    public List<Stage> stages = new List<Stage>();

    public Area()
    {
    }

    public int Id()
    {
        return id;
    }

    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
        {
            id = json["Id"].AsInt;
            // The sprite name follows the id, so Id 7 gives "area_7".
            spriteName = "area_" + id;
        }
        if (json["Name"] != null)
        {
            name = (string)json["Name"];
        }
        if (json["MinLevel"] != null)
        {
            minLevel = json["MinLevel"].AsInt;
        }
        if (json["PosX"] != null)
        {
            posX = json["PosX"].AsInt;
        }
        if (json["PosY"] != null)
        {
            posY = json["PosY"].AsInt;
        }
    }
}
