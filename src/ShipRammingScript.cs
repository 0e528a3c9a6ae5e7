/*
 * Moves one ship into another to ram it, and plays the impact. StartRam tweens parentShip toward
 * targetPosition. When this object's trigger touches the target ship's ShipColliderScript, the
 * impact runs once: both ships are nudged along the rammer's forward direction, the target shakes,
 * and three explosion effects spawn 0.2 seconds apart.
 */
using UnityEngine;
using System.Collections;

public class ShipRammingScript : MonoBehaviour
{
    public GameObject   parentShip;
    public GameObject   targetShip;

    public Vector3      targetPosition;
    public float        duration = 1.5f;
    public float        delay;

    public string       fxExplosionName;
    public string       sfxExplosionName;
    /// <summary>
    /// Makes the impact run only once, even if the trigger fires again while the ships overlap.
    /// </summary>
    bool hasCollided = false;

    void Start()
    {        
    }

    void Update()
    {
    }

    /// <summary>
    /// targetShip must be assigned before any trigger contact, because it is looked up on every
    /// entry.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {            
        ShipColliderScript collideShipScript = other.GetComponentInChildren<ShipColliderScript>();
        ShipColliderScript targetShipScript = targetShip.GetComponentInChildren<ShipColliderScript>();

        if (!hasCollided && collideShipScript != null && targetShipScript != null && collideShipScript == targetShipScript)
        {
            hasCollided = true;

            Hashtable argsTable = new Hashtable();
            argsTable.Add("easeType", "easeOutCubic");
            // Stops the ram tween and pushes the rammer 0.8 units further along its own forward
            // direction.
            argsTable.Add("position", parentShip.transform.position + parentShip.transform.forward * 0.8f);
            argsTable.Add("time", 0.5f);
            iTween.Stop(parentShip);
            iTween.MoveTo(parentShip, argsTable);
            
            argsTable = new Hashtable();
            argsTable.Add("easeType", "easeOutCubic");
            // The target is pushed 0.5 units along the rammer's forward direction, so it moves
            // away from the impact.
            argsTable.Add("position", targetShip.transform.position + parentShip.transform.forward * 0.5f);
            argsTable.Add("time", 0.5f);
            iTween.MoveTo(targetShip, argsTable);
            
            iTween.ShakeRotation(targetShip, iTween.Hash("amount", new Vector3(0, 5, 10.5f), "islocal", true, "time", 0.5f));
            StartCoroutine(ramExplosions());
        }
    }

    /// <summary>
    /// With easeInCubic the ship starts slowly and is fastest as it arrives, after waiting delay
    /// seconds.
    /// </summary>
    public void StartRam()
    {
        iTween.Stop(parentShip);
        Hashtable argsTable = new Hashtable();
        argsTable.Add("easeType", "easeInCubic");
        argsTable.Add("position", targetPosition);
        argsTable.Add("time", duration);
        argsTable.Add("delay", delay);
        iTween.MoveTo(parentShip, argsTable);
    }

    IEnumerator ramExplosions()
    {
        if(fxExplosionName != string.Empty)
        {            
            for(int i = 0; i < 3; ++i)
            {                
                GameObject explosion = CombatUIUtil.current.GetFxObject(fxExplosionName, gameObject.transform.position, gameObject.transform.rotation, 3.0f);
                explosion.SetActive(true);

                if(sfxExplosionName != string.Empty)
                {
                    AudioManager.current.play_sfx(sfxExplosionName, false);
                }
                
                // Waits about 0.2 seconds of frame time between the three explosions.
                float      elapsedTime = 0;
                while (elapsedTime < 0.2f)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }
            }
        }
    }
}
