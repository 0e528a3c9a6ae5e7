/*
 * Holds public references to the weapon, trail and thruster objects of a mecha model.
 * MechaSpecialScript finds this component in a ship's children to toggle the weapon arrays.
 */
using UnityEngine;

public class MechaPrefabScript : MonoBehaviour
{
    public GameObject[] RangedWeapons;
    public GameObject[] MeleeWeapons;
    public GameObject[] WeaponTrails;
    public GameObject[] AllThrusters;
    public GameObject AllThrustersHolder;
    public GameObject UpperThrustersHolder;
    public GameObject LowerThrustersHolder;

    public Vector3 CutsceneRotationOffset;

    void Start()
    {
    }

    void Update()
    {

    }

}
