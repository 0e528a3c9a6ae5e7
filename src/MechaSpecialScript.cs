/*
 * Drives a ship's special melee attack through its child Animator, iTween and the weapon objects
 * listed on a child MechaPrefabScript. PlayAttackAnimation starts the Special state and freezes it
 * partway. StartAttack swaps to melee weapons and tweens the ship to targetPosition, holding the
 * pose at another point. AddExplosions spawns the hit effect and sound on targetShip after a short
 * wait. StopAttackAnimation restores animator speed and the ranged weapons. Every method that
 * reads parentShip looks up its components afresh, so parentShip must be set before any call to
 * them.
 */
using UnityEngine;
using System.Collections;

public class MechaSpecialScript : MonoBehaviour
{
    public GameObject parentShip;
    public GameObject targetShip;
    public Vector3 targetPosition;
    public float delay;
    public float duration = 1.5f;
    public string fxExplosionName;
    public string sfxExplosionName;

    void Start()
    {

    }

    void Update()
    {
    }

    public void StopAttackAnimation()
    {
        Animator anim = parentShip.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.SetBool("isSpecial", false);
            anim.speed = 1f;
        }

        ShowMeleeWeapons(false);
        ShowWeaponTrails(false);
    }

    public void StartAttack()
    {
        // Stops tweens already running on the ship so this move does not run alongside them.
        iTween.Stop(parentShip);
        ShowMeleeWeapons(true);
        ShowWeaponTrails(true);
        Hashtable args = new Hashtable();
        args.Add("easeType", "easeOutCubic");
        args.Add("position", targetPosition);
        args.Add("time", duration);
        args.Add("delay", delay);
        iTween.MoveTo(parentShip, args);

        Animator anim = parentShip.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.Play("Special", -1, .378f);
            // Speed 0 holds the pose at 0.378 of the Special clip while the ship slides.
            anim.speed = 0f;
        }
    }

    public IEnumerator AddExplosions()
    {
        // An empty effect name skips the wait, the effect and the sound.
        if (fxExplosionName != string.Empty)
        {
            float elapsedTime = 0f;
            // Waits about half a second, counted in frame time, before spawning the effect.
            while (elapsedTime < .5f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            GameObject explosion = CombatUIUtil.current.GetFxObject(fxExplosionName, targetShip.transform.position, targetShip.transform.rotation, 3f);
            explosion.SetActive(true);

            if (sfxExplosionName != string.Empty)
            {
                AudioManager.current.play_sfx(sfxExplosionName, false);
            }
        }
    }

    public IEnumerator PlayAttackAnimation()
    {
        Animator  anim = parentShip.GetComponentInChildren<Animator>();
        if (anim == null)
        {
            yield break;
        }

        anim.Play("Special", -1, .244f);
        anim.speed = .8f;
        anim.SetBool("isSpecial", true);

        ShowWeaponTrails(true);

        // Advances one frame at a time until the normalized time lands in [0.666, 1) or about 2
        // seconds pass, then freezes the clip with speed 0.
        float elapsedTime = 0f;
        while (elapsedTime < 2f)
        {
            elapsedTime += Time.deltaTime;
            float nTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            if (nTime < 1f && nTime >= 0.666f)
            {
                break;
            }
            yield return null;
        }
        anim.speed = 0f;

    }

    public void ShowMeleeWeapons(bool flg)
    {

        MechaPrefabScript prefabScript = parentShip.GetComponentInChildren<MechaPrefabScript>();
        if (prefabScript != null)
        {
            // The ranged and melee sets are set opposite each other: true shows melee and hides
            // ranged, and false does the reverse. Null entries are skipped.
            if (prefabScript.RangedWeapons != null)
            {
                for (int i = 0; i < prefabScript.RangedWeapons.Length; i++)
                {
                    if (prefabScript.RangedWeapons[i] == null) continue;
                    prefabScript.RangedWeapons[i].SetActive(!flg);
                }
            }

            if (prefabScript.MeleeWeapons != null)
            {
                for (int i = 0; i < prefabScript.MeleeWeapons.Length; i++)
                {
                    if (prefabScript.MeleeWeapons[i] == null) continue;
                    prefabScript.MeleeWeapons[i].SetActive(flg);
                }
            }
        }
    }

    public void ShowWeaponTrails(bool flg)
    {
        MechaPrefabScript prefabScript = parentShip.GetComponentInChildren<MechaPrefabScript>();
        if (prefabScript != null)
        {
            if (prefabScript.WeaponTrails != null)
            {
                for (int i = 0; i < prefabScript.WeaponTrails.Length; i++)
                {
                    if (prefabScript.WeaponTrails[i] == null) continue;
                    prefabScript.WeaponTrails[i].SetActive(flg);
                }
            }
        }
    }
}
