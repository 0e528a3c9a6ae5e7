/*
 * Turns a ship's heavy and medium turrets together. Start sets the default rotation to identity.
 * RotateTurrets plays the rotate sound, snaps each assigned turret to that world rotation and then
 * tweens it around y by the same relative amount.
 */
using UnityEngine;
using System.Collections;

public class ShipTurretScript : MonoBehaviour
{
    public GameObject[] heavyTurrets;
    public GameObject[] mediumTurrets;

    private Quaternion defaultRotate;

    void Start()
    {
        defaultRotate = Quaternion.identity;
    }

    void Update()
    {
    }

    public void RotateTurrets(float timeToRotate = 2)
    {
        GameObject turret;
        // iTween's RotateBy reads this as a fraction of a full turn, so 0.125 means 45 degrees
        // around y.
        Vector3 rotationAmount = new Vector3(0, 0.125f, 0);

        var ht = new Hashtable();
        ht.Add("amount", rotationAmount);
        ht.Add("easeType", "linear");
        ht.Add("time", timeToRotate);

        AudioManager.current.play_sfx("sfx_turret_rotate1", false);

        if (heavyTurrets != null)
        {
            for (int i = 0; i < heavyTurrets.Length; ++i)
            {
                turret = heavyTurrets[i];
                if (turret == null)
                {
                    continue;
                }            
                // Resetting first makes each call end at the same 45 degrees, instead of adding to
                // the last rotation.
                turret.transform.rotation = defaultRotate;
                iTween.RotateBy(turret, ht);
            }
        }

        if (mediumTurrets != null)
        {
            for (int i = 0; i < mediumTurrets.Length; ++i)
            {
                turret = mediumTurrets[i];
                if (turret == null)
                {
                    continue;
                }                
                turret.transform.rotation = defaultRotate;                
                iTween.RotateBy(turret, ht);
            }
        }
    }
}
