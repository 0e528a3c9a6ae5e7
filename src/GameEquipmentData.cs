/*
 * Holds equipment records parsed from a JSON array, keyed by each record's Id, in a single
 * component reached through Instance. initData fills or refills the table, and getData answers
 * lookups, returning null before any load or for an unknown id.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class GameEquipmentData : MonoBehaviour
{
    private static GameEquipmentData instance = null;

    private Dictionary<int, JSONNode> data;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Reuses a component already in the scene or creates one on a new GameObject that survives
    /// scene loads. The result is cached, so later reads skip the search.
    /// </summary>
    public static GameEquipmentData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameEquipmentData)) as GameEquipmentData;
                if (instance == null)
                {
                    GameObject go = new GameObject();
                    instance = go.AddComponent<GameEquipmentData>();
                    DontDestroyOnLoad(go);
                }
            }
            return instance;
        }
    }

    void Awake()
    {
 
    }

    public void initData(string str)
    {
        if (data != null)
        {
            data.Clear();
        }
        else
        {
            data = new Dictionary<int, JSONNode>();
        }
        JSONArray parsed = JSONNode.Parse(str) as JSONArray;

        foreach (JSONNode o in parsed)
        {    
            // Records are added in array order. A second record with the same Id makes Add throw,
            // and the table keeps whatever was added before it.
            data.Add(o["Id"].AsInt, o);
        }
    }

    public JSONNode getData(int id)
    {
        if (data == null)
        {
            return null;
        }
        if (!data.ContainsKey(id))
        {
            return null;
        }
        return data[id];
    }
}
