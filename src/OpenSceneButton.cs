/*
 * On click, asks SceneLoaderController to load the configured scene and tags the request with this
 * class's name.
 */
using UnityEngine;

public class OpenSceneButton : MonoBehaviour {

    public string scene;

    void OnClick() {
        SceneLoaderController.CallSceneLoader(scene, "OpenSceneButton");
    }
}
