/*
 * In the explore_area scene, releasing Escape loads main_menu. Every other scene ignores the key.
 */
using UnityEngine;

public class ExploreBackButton : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if (Application.loadedLevelName != "explore_area")
            return;
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.LoadLevel("main_menu");
            return;
        }
    }
}
