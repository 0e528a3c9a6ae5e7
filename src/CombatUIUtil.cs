/*
 * Provides effect spawning, popup text colours and hit-point summaries for the combat scene. Awake
 * stores the instance in current so other code can reach it without a reference. GetFxObject takes
 * an effect from a pool when one exists; otherwise it loads the prefab from Resources, and each
 * path removes the object after despawnTime. CalculateHpLeft writes each ship's hp fraction and
 * the per-side averages back into CombatState.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class CombatUIUtil : MonoBehaviour {

    public static CombatUIUtil current;

    public static Color32 PopupTextColorRedTop = new Color32(253, 58, 94, 255);
    public static Color32 PopupTextColorRedBottom = new Color32(255, 176, 187, 255);

    public static Color32 PopupTextColorOrangeTop = new Color32(255, 200, 1, 255);
    public static Color32 PopupTextColorOrangeBottom = new Color32(255, 251, 191, 255);

    public static Color32 PopupTextColorGreenTop = new Color32(9 //r
        , 255//g
        , 183 //b
        , 255);//a

    public static Color32 PopupTextColorGreenBottom = new Color32(181, 255, 233, 255);

    public static Color32 PopupTextColorGreyTop = new Color32(147, 147, 147, 255);
    public static Color32 PopupTextColorGreyBottom = new Color32(231, 231, 231, 255);

    public static Color32 PopupTextColorWhite = new Color32(255, 255, 255, 255);

    void Awake()
    {
        current = this;
    }

    /// <summary>
    /// Spawns from the PoolManager pool named prefabname and returns the object to the pool after
    /// despawnTime seconds. Without a pool or pooled object, it instantiates FX/prefabname from
    /// Resources, or an empty GameObject if that fails, and destroys it after despawnTime. The
    /// caller therefore never receives null.
    /// </summary>
    public GameObject GetFxObject(string prefabname, Vector3 position, Quaternion rotation, float despawnTime = 3.0f)
    {
        PoolManager.ObjectPool pool = PoolManager.Pool[prefabname] as PoolManager.ObjectPool;
        GameObject go = null;

        if (pool != null)
        {
            go = pool.Spawn(false);

            if (go != null)
            {
                // Stopping tweens and cycling the active flag restarts a reused object cleanly at
                // its new position, since its components run their enable logic again.
                iTween.Stop(go, true);
                go.SetActive(false);
                go.transform.position = position;
                go.transform.rotation = rotation;
                go.SetActive(true);


                // The timer callback captures pool and go, so this exact instance is despawned
                // even if the method is called again before it fires.
                Observable.Timer(TimeSpan.FromSeconds(despawnTime)).Subscribe(x => pool.Despawn(go));
            }
        }

        if (go == null)
        {
            UnityEngine.Object res = Resources.Load("FX/" + prefabname);
            go = res != null ? Instantiate(res, position, rotation) as GameObject : null;

            if (go == null)
            {
                go = new GameObject();
            }

            go.SetActive(true);
            Destroy(go, despawnTime);
        }

        return go;
    }

    /// <summary>
    /// Case-sensitive: only "red", "green", "orange" and "grey" pick a gradient. Anything else,
    /// including null, empty or "Red", gives white for both the top and bottom colours.
    /// </summary>
    private void SetColour(string colour, out Color32 topColor, out Color32 bottomColor)
    {
        if (colour != null && colour != string.Empty)
        {
            if (colour == "red")
            {
                topColor = PopupTextColorRedTop;
                bottomColor = PopupTextColorRedBottom;
                return;
            }
            else if (colour == "green")
            {
                topColor = PopupTextColorGreenTop;
                bottomColor = PopupTextColorGreenBottom;
                return;
            }
            else if (colour == "orange")
            {
                topColor = PopupTextColorOrangeTop;
                bottomColor = PopupTextColorOrangeBottom;
                return;
            }
            else if (colour == "grey")
            {
                topColor = PopupTextColorGreyTop;
                bottomColor = PopupTextColorGreyBottom;
                return;
            }
        }

        topColor = PopupTextColorWhite;
        bottomColor = PopupTextColorWhite;
    }

    /// <summary>
    /// Each ship's hpLeft is hp/hpMax; for example, 30 of 120 gives 0.25. The side average is the
    /// plain mean, so ships at 0.25 and 0.75 average 0.5. A side with no ships divides 0 by 0,
    /// which gives NaN.
    /// </summary>
    public void CalculateHpLeft()
    {
        ShipCombat[] cs = CombatState.leftChars;
        int len = cs.Length;

        CombatState.avgPlayerHpLeft = 0;

        for (int i = 0; i < len; i++)
        {
            ShipCombat s = cs[i];
            s.hpLeft = (float)s.hp / (float)s.hpMax;

            CombatState.avgPlayerHpLeft += s.hpLeft;
        }

        CombatState.avgPlayerHpLeft /= len;

        cs = CombatState.rightChars;
        len = cs.Length;

        CombatState.avgEnemyHpLeft = 0;

        for (int i = 0; i < len; i++)
        {
            ShipCombat s = cs[i];
            s.hpLeft = (float)s.hp / (float)s.hpMax;

            CombatState.avgEnemyHpLeft += s.hpLeft;
        }

        CombatState.avgEnemyHpLeft /= len;
    }
}
