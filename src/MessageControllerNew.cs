/*
 * Static entry point for one shared message box. Init loads the MessageCanvas prefab from
 * Resources on first use, reactivates that same object afterwards, and hands each message to its
 * MessageControllerInstance. While a message is up, other active canvases are deactivated and kept
 * in the shared hiddenCanvases list. Hide reactivates them and then deactivates the message
 * canvas, so each ShowMessage should be matched by a Hide.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageControllerNew : MonoBehaviour
{
    const string GAMEOBJECT_NAME = "MessageCanvas";
    static GameObject thisCanvas;
    public static MessageControllerInstance thisInstance;
    static List<Canvas> hiddenCanvases;

    public enum Type{
        Close = 1,
        NoClose = 2,
        Confirm = 3,
        AutoClose = 4,
        Error = 5,
        Download = 6
    }

    /// <summary>
    /// False before the first Init or after the canvas is destroyed. Otherwise it follows
    /// activeInHierarchy, so an inactive parent also makes it false.
    /// </summary>
    public static bool isActive
    {
        get {
            if (thisCanvas == null) {
                return false;
            }
            return thisCanvas.activeInHierarchy;
        }
    }
    
    /// <summary>
    /// Returns false if the box is already visible or the prefab lacks MessageControllerInstance.
    /// True means the canvas is shown and other UI is hidden.
    /// </summary>
    public static bool Init() {
        // make sure an event system exists so the message box can receive input
        UnityEngine.EventSystems.EventSystem[] eventSystems = FindObjectsOfType<UnityEngine.EventSystems.EventSystem>();
        if (eventSystems.Length <= 0){
            GameObject go = new GameObject();
            go.AddComponent<UnityEngine.EventSystems.EventSystem>();                
            go.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();    
            go.AddComponent<UnityEngine.EventSystems.TouchInputModule>();  
            go.name = "EventSystem";
        }
     
        // if the canvas is already open, then return
        if (thisCanvas && thisCanvas.activeInHierarchy) {
            Debug.Log("Warning: " + GAMEOBJECT_NAME + " already active panel. New calls ignored.");
            return false;
        }
        // if not exist then create canvas and instance
        if (thisCanvas == null) {
            thisCanvas = Instantiate(Resources.Load("GUI/Panels/" + GAMEOBJECT_NAME)) as GameObject;
            // Passing null with false keeps the canvas at the scene root and keeps its
            // prefab-local transform values.
            thisCanvas.transform.SetParent(null,false);
            thisCanvas.name = GAMEOBJECT_NAME;
        } else {
            thisCanvas.SetActive(true);
        }
        thisInstance = thisCanvas.GetComponent<MessageControllerInstance>();
        if (thisInstance == null) {
            Debug.Log("Error with panel instance.");
            return false;
        }
        HideOtherUI();
        return true;
    }
    // this method disables all other active canvases except the dialogue canvas
    // and the message canvas, remembering them so they can be shown again.
    public static void HideOtherUI(bool deactivateOtherUI = true) {
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        // A new list on every call throws away canvases remembered earlier. With deactivateOtherUI
        // false, the list simply ends up empty.
        hiddenCanvases = new List<Canvas>();
        foreach (Canvas c in canvases ) {
            if (c.name == "DialogueCanvas") {
                continue;
            }
            if (c.name == GAMEOBJECT_NAME) {
                continue;
            }
            if (c.gameObject.activeInHierarchy) {
                if (deactivateOtherUI){
                    c.gameObject.SetActive(false);
                    hiddenCanvases.Add(c);
                }
            }
        }
    }
    public static void ShowMessage(string msg, Type type=Type.Close,MessageControllerInstance.CallBack confirmCallBackFunction=null,
                            MessageControllerInstance.CallBack cancelCallBackFunction=null) {
        // The result of Init is ignored, so while a box is already open the message still goes to
        // the existing instance.
        Init();
        thisInstance.ShowMessage(msg,type,confirmCallBackFunction,cancelCallBackFunction);
    }
    public static void ShowSystemNotice(string msg, float seconds = 2f) {
        ShowMessage(msg, Type.NoClose);
        // Invoke runs FadeOutAndClose by name after the delay, two by default, because NoClose
        // gives the user no close control.
        thisInstance.Invoke("FadeOutAndClose", seconds);
    }

    public static void ResetOtherUIList() {
        hiddenCanvases = new List<Canvas>();
    }
    public static void ShowOtherUI() {
        if (hiddenCanvases == null) {
            return;
        }
        foreach (Canvas c in hiddenCanvases) {
            // Canvases destroyed while hidden compare equal to null in Unity and are skipped.
            if (c != null) {
                c.gameObject.SetActive(true);
            }
        }
        // The list is cleared so that a second call does not reactivate the same canvases again.
        ResetOtherUIList();
    }
    //enables us to turn on other UI components when game object becomes inactive
    public static void AddShowOtherUIOnHide(GameObject obj) {
        if (hiddenCanvases == null) {
            hiddenCanvases = new List<Canvas>();
        }
        Canvas canvas = obj.GetComponent<Canvas>();
        if (canvas != null) {
            hiddenCanvases.Add(canvas);
        }
    }

    // simply hide the Message Box while still reserving the memory with the Canvas
    public static void Hide() {
        if (thisCanvas == null) {
            return;
        }
        // Other UI is restored before the message canvas itself is deactivated.
        ShowOtherUI();
        thisCanvas.SetActive(false);
    }
}
