/*
 * Controls one ship model's turrets, weapon spawn points, colliders, explosion and skin textures.
 * Start records each turret's starting local rotation, resolves the default firing direction and
 * starts a coroutine that puts the show/hide-on-explode objects into their intact state one frame
 * later. AnimateTurrets and GetValidWeaponSpawnLocation use the same yaw comparison: a turret or
 * spawn point is only used if its parent turret's yaw is within MAX_TURRET_ROTATION_ANGLE of the
 * target. ResetTurrets restores the rotations captured in Start, so it does nothing useful before
 * Start has run. Explode switches the show/hide objects the other way and breaks apart the child
 * FracturedObject.
 */
using System.Collections;
using System.Collections.Generic;
using LocalizationPackage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class  ShipPrefabScript : MonoBehaviour
{
    /// <summary>
    /// Local Euler angles chosen in Start from defaultFiringDirectionType, in the same form as the
    /// rotateTarget that AnimateTurrets takes.
    /// </summary>
    public Vector3 defaultFiringDirection { get; private set; }

    /// <summary>
    /// Largest yaw difference, in degrees, at which a turret is animated or a spawn point is used.
    /// </summary>
    public const float  MAX_TURRET_ROTATION_ANGLE = 95f;
    public const float  TURRET_ROTATION_TIME      = 2f;

    public float ExplosionForce = 2.5f;

    //Ship size
    public Vector3 shipCombatGridScale;
    public Vector3 shipMainMenuScale;

    public GameObject[]       PhysicalTurrets;
    /// <summary>
    /// Filled in Start with one entry per PhysicalTurrets slot, including null slots, so indices
    /// match for ResetTurrets.
    /// </summary>
    private Vector3[]         PhysicalTurretsOriginalPosition;
    public GameObject[]       EnergyTurrets;
    private Vector3[]         EnergyTurretsOriginalPosition;
    public bool HasPhysicalTurrets { get; private set; }
    public bool HasEnergyTurrets { get; private set; }

    public GameObject[] PhysicalWeaponSpawnLocation;
    public GameObject[] EnergyWeaponSpawnLocation;
    public GameObject[] ExplosiveWeaponSpawnLocation;

    public GameObject[] EngineHolderList;

    public GameObject[] HideOnExplodeArray;
    public GameObject[] ShowOnExplodeArray;

    public GameObject ShipShieldCollider;
    public GameObject ShipCollider;

    public int skinId;

    public Ship         ship;
    public int          id;
    public FracturedObject fractured;
    
    /// <summary>
    /// Holds a ShipFiringDirection value as an int. Because the enum starts at 1, a value of 0 or
    /// any unknown number falls to the default case in Start and means Forward.
    /// </summary>
    public int defaultFiringDirectionType = (int)ShipFiringDirection.Forward;
    public Vector3 TurretDirectionForward { get; private set; }
    public Vector3 TurretDirectionDiagonalLeft  { get; private set; }
    public Vector3 TurretDirectionDiagonalRight { get; private set; }
    
    
    public bool isMecha;

    // Use this for initialization
    void Start ()
    {
        // Only the y (yaw) component differs: 0 for forward, 45 for right, and 315 (the same as
        // -45) for left.
        TurretDirectionForward      = new Vector3(0.0f, 0.0f, 0.0f);
        TurretDirectionDiagonalRight = new Vector3(0.0f, 45.0f, 0.0f);
        TurretDirectionDiagonalLeft  = new Vector3(0.0f, 315.0f, 0.0f);

        //
        // turret settings
        //
        {
            if (    PhysicalTurrets != null
                && PhysicalTurrets.Length > 0
            ) {
                // Only created when turrets exist, so ResetTurrets checks both the Has flag and
                // this array.
                PhysicalTurretsOriginalPosition = new Vector3[PhysicalTurrets.Length];

                for(int i = 0; i < PhysicalTurrets.Length; ++i) {
                    // Local angles captured once here. ResetTurrets writes them back as
                    // local angles.
                    PhysicalTurretsOriginalPosition[i] = PhysicalTurrets[i].transform.localEulerAngles;
                }

                HasPhysicalTurrets = true;
            }
            else {
                HasPhysicalTurrets = false;
            }
        }

        {
            if (    EnergyTurrets != null
                && EnergyTurrets.Length > 0
            ) {
                EnergyTurretsOriginalPosition = new Vector3[EnergyTurrets.Length];

                for(int i = 0; i < EnergyTurrets.Length; ++i) {
                    EnergyTurretsOriginalPosition[i] = EnergyTurrets[i].transform.localEulerAngles;
                }

                HasEnergyTurrets = true;
            }
            else {
                HasEnergyTurrets = false;
            }
        }

        // For example, a value of 2 maps to DiagonalLeft and sets the direction to (0, 315, 0).
        switch((ShipFiringDirection)defaultFiringDirectionType)
        {
            case ShipFiringDirection.Forward:
            {
                defaultFiringDirection = TurretDirectionForward;
                break;
            }
            
            case ShipFiringDirection.DiagonalLeft:
            {
                defaultFiringDirection = TurretDirectionDiagonalLeft;
                break;
            }
            
            case ShipFiringDirection.DiagonalRight:
            {
                defaultFiringDirection = TurretDirectionDiagonalRight;
                break;
            }
            
            default:
            {
                defaultFiringDirection = TurretDirectionForward;
                break;
            }
        }

        // The one-frame delay in the coroutine lets the other scripts' Start methods run before
        // the objects are toggled.
        StartCoroutine(HideFracturedObject());
    }
    
    /// <summary>
    /// Returns early when there is no fractured object, no skin (skinId below 1) or an unknown
    /// skin. Otherwise it starts a texture coroutine for the body and for the weapon separately.
    /// </summary>
    public void InitModel()
    {
        if(fractured == null)
        {
            print("no fracture ");
            return;
        }
        if (skinId < 1)
        {
            return;
        }
        if (!ship.skinList.ContainsKey(skinId))
        {
            return;
        }
        var skin = ship.skinList[skinId];
        // Only swaps a texture when both names are non-empty and the skin's name differs from the
        // ship's current texture name.
        if (ship.textureBody != string.Empty && skin.body != string.Empty && ship.textureBody != skin.body)
        {
            StartCoroutine(Utils.GetShipTextureAssetBundle(skin.body, ship.textureBody, fractured));
        }
        else
        {
            print("no body");
        }

        if (ship.textureWeapon != string.Empty && skin.weapon != string.Empty && ship.textureWeapon != skin.weapon)
        {
            StartCoroutine(Utils.GetShipTextureAssetBundle(skin.weapon, ship.textureWeapon, fractured));
        }
        else
        {
            print("no weapon");
        }

    }
    /// <summary>
    /// Sets the intact-ship state: debris objects inactive and normal parts active. Explode does
    /// the exact opposite.
    /// </summary>
    IEnumerator HideFracturedObject()
    {
        yield return null;
        if (ShowOnExplodeArray != null)
        {
            for (int i = 0; i < ShowOnExplodeArray.Length; ++i)
            {
                if (ShowOnExplodeArray[i] != null)
                {
                    ShowOnExplodeArray[i].SetActive(false);
                }
            }
        }
        
        if (HideOnExplodeArray != null)
        {
            for (int i = 0; i < HideOnExplodeArray.Length; ++i)
            {
                if (HideOnExplodeArray[i] != null)
                {
                    HideOnExplodeArray[i].SetActive(true);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true if at least one turret started rotating. Returns false for a type with no array
    /// assigned.
    /// </summary>
    public bool AnimateTurrets(TurretType type, Vector3 rotateTarget)
    {
        GameObject[] turrets = null;
        switch (type)
        {
            case TurretType.PhysicalTurret:
                turrets = PhysicalTurrets;
                break;
             case TurretType.EnergyTurret:
                turrets = EnergyTurrets;
                break;
        }

        if (turrets == null)
        {
            return false;
        }
        
        bool  shouldRotate = false;
        float angle;
        float targetY;
        float currentY;
        
        // One argument table is shared by every turret, so all of them rotate to the same local
        // target in TURRET_ROTATION_TIME seconds.
        var hashtable = new Hashtable();
        hashtable.Add("rotation", rotateTarget);
        hashtable.Add("islocal", true);
        hashtable.Add("easeType", "linear");
        hashtable.Add("time", TURRET_ROTATION_TIME);


        for (int i = 0; i < turrets.Length; ++i)
        {
            GameObject turret = turrets[i];
            if(turret != null)
            {
                targetY  = rotateTarget.y;
                currentY = turret.transform.localEulerAngles.y;

                // Brings both yaws onto the same side of the 0/360 wrap. For example, current 350
                // and target 10: 350 - 10 = 340 > 180, so the target becomes 370 and the angle is
                // 20.
                if(currentY - targetY > 180)
                {
                    targetY += 360;
                }

                if(targetY - currentY > 180)
                {
                    currentY += 360;
                }

                angle = Mathf.Abs(currentY - targetY);
                if(angle == 0)
                {
                    continue;
                }

                // Turrets that would need 95 degrees or more are left where they are and are not
                // counted in the result.
                if (angle < MAX_TURRET_ROTATION_ANGLE)
                {
                    iTween.RotateTo(turret, hashtable);
                    shouldRotate = true;
                }
            }
        }

        // The rotate sound plays on every call that has a turret array, even when no turret
        // rotates. Audio errors are logged rather than thrown.
        try
        {
            AudioManager.current.play_sfx("sfx_turret_rotate1", false);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
        }

        return shouldRotate;
    }


    public enum TurretType
    {
        PhysicalTurret = 1,
        EnergyTurret   = 2,
    }

    public enum ShipFiringDirection
    {
        Forward       = 1,
        DiagonalLeft  = 2,
        DiagonalRight = 3,
    }


    /// <summary>
    /// Writes back the local angles captured in Start. Indices line up because the original arrays
    /// have the same length as the turret arrays.
    /// </summary>
    public void ResetTurrets()
    {
        if(HasPhysicalTurrets && PhysicalTurretsOriginalPosition != null)
        {
            for (int i = 0; i < PhysicalTurrets.Length; ++i)
            {
                GameObject turret = PhysicalTurrets[i];
                if(turret != null)
                {
                    turret.transform.localEulerAngles = PhysicalTurretsOriginalPosition[i];
                }
            }
        }

        if(HasEnergyTurrets && EnergyTurretsOriginalPosition != null)
        {
            for (int i = 0; i < EnergyTurrets.Length; ++i)
            {
                GameObject turret = EnergyTurrets[i];
                if(turret != null)
                {
                    turret.transform.localEulerAngles = EnergyTurretsOriginalPosition[i];
                }
            }
        }
    }

    /// <summary>
    /// Flips the objects that HideFracturedObject set up, then pushes the fragments apart.
    /// </summary>
    public void Explode()
    {
        //EXPLODE SHIP
        //Additional things to hide and show.

        if (HideOnExplodeArray != null)
        {
            for (int i = 0; i < HideOnExplodeArray.Length; ++i)
            {
                if (HideOnExplodeArray[i] != null)
                {
                    HideOnExplodeArray[i].SetActive(false);
                }
            }
        }
        
        if (ShowOnExplodeArray != null)
        {
            for (int i = 0; i < ShowOnExplodeArray.Length; ++i)
            {
                if (ShowOnExplodeArray[i] != null)
                {
                    ShowOnExplodeArray[i].SetActive(true);
                }
            }
        }

        // Searches the children for the component instead of using the fractured field.
        var shipFracturedObject = gameObject.GetComponentInChildren<FracturedObject>();
        // Picks a random point within 0.3 units of the ship's centre, so the fragments scatter a
        // little differently each time.
        var addForcePosition = gameObject.transform.position + Random.insideUnitSphere * 0.3f;

        if (shipFracturedObject != null)
        {
            shipFracturedObject.Explode(addForcePosition, ExplosionForce);
        }
    }

    /// <summary>
    /// Returns null for a damage type with no array. Otherwise it returns a list, which may be
    /// empty.
    /// </summary>
    public List<GameObject> GetValidWeaponSpawnLocation(Weapon.DamageType dmgType, Vector3 rotateTarget)
    {
        List<GameObject> spawns = null;

        GameObject[] spawnArray = null;
        switch(dmgType)
        {
            case Weapon.DamageType.Physical:
            {
                spawnArray = PhysicalWeaponSpawnLocation;
                break;
            }
            case Weapon.DamageType.Energy:
            {
                spawnArray = EnergyWeaponSpawnLocation;
                break;
            }
            case Weapon.DamageType.Explosive:
            {
                spawnArray = ExplosiveWeaponSpawnLocation;
                break;
            }
        }
        
        
        if(spawnArray != null)
        {
            spawns = new List<GameObject>();

            float targetY;
            float currentY;
            float angle;

            for (int i = 0; i < spawnArray.Length; ++i)
            {
                if(spawnArray[i] == null)
                {
                    continue;
                }

                // A spawn point is compared by its parent turret's yaw, so points with no parent
                // are skipped.
                if(spawnArray[i].transform.parent == null || spawnArray[i].transform.parent.gameObject == null)
                {
                    continue;
                }

                //explosive fires towards the turret direction, so it skips the angle check

                if(dmgType == Weapon.DamageType.Explosive)
                {
                    spawns.Add(spawnArray[i]);
                }
                else
                {
                    targetY  = rotateTarget.y;
                    // Uses the same wrap adjustment as AnimateTurrets. Here a difference of
                    // exactly 95 degrees is still accepted.
                    currentY = spawnArray[i].transform.parent.gameObject.transform.localEulerAngles.y;
                    
                    if(currentY - targetY > 180)
                    {
                        targetY += 360;
                    }

                    if(targetY - currentY > 180)
                    {
                        currentY += 360;
                    }

                    angle = Mathf.Abs(currentY - targetY);
                    if(angle > MAX_TURRET_ROTATION_ANGLE)
                    {
                        continue;
                    }
                    
                    spawns.Add(spawnArray[i]);
                }
            }
        }

        return spawns;
    }

    /// <summary>
    /// Turns the hull collider object on or off. Nothing happens if none is assigned.
    /// </summary>
    public void SetShipCollider(bool flg)
    {
        if (ShipCollider != null)
        {
            ShipCollider.SetActive(flg);
        }
    }

    public void SetShipShieldCollider(bool flg)
    {
        if (ShipShieldCollider != null)
        {
            ShipShieldCollider.SetActive(flg);
        }
    }
}
