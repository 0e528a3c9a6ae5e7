// ===========================================================================
// 	This script controls itemDetail canvases.
//	Sets up and initalizes and attaches a canvas to the scene.
//	Attach to an empty game object for control.
// ===========================================================================
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Details controller.
/// </summary>
public class DetailsController : MonoBehaviour
{
	// ========================================================================
	// GameObject name of instance canvas
	private const string GAMEOBJECT_NAME = "ItemDetailsCanvas";
	/// <summary>
	/// A single canvas shared by all callers, created once and reused. If it has been destroyed,
	/// Unity's null check makes Init instantiate a new one.
	/// </summary>
	private static GameObject thisCanvas;
	private static DetailsControllerInstance thisInstance;
	// List of objects closed
	// So the canvas does not close the whole scene
	private static List<Canvas> hiddenCanvases;

	// ========================================================================
	/// <summary>
	/// Gets a value indicating whether this instance is active.
	/// </summary>
	/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
	public static bool isActive
	{
		get
		{
			if (thisCanvas == null) return false;
			return thisCanvas.activeInHierarchy;
		}
	}

	// ========================================================================
	/// <summary>
	/// Inits the canvas.
	/// </summary>
	public static bool Init(bool deactivateOtherUI = true)
	{
		// Check if one is already active

		if (thisCanvas && thisCanvas.activeInHierarchy)
		{
			// Refused while open because HideOtherUI replaces hiddenCanvases, and a second call
			// would forget the canvases the first one hid.
			Debug.Log("Warning: ItemDetailsCanvas already active panel. New calls ignored.");
			return false;
		}

		if (!thisCanvas)
		{
			// Setup canvas
			thisCanvas = Instantiate(Resources.Load("GUI/Panels/ItemDetailsCanvas")) as GameObject;		// Load from resources
			thisCanvas.transform.SetParent(null, false);
			// Override name
			thisCanvas.name = GAMEOBJECT_NAME;
		}
		else
		{
			thisCanvas.SetActive(true);
		}

		// Link up to instance script
		thisInstance = thisCanvas.GetComponent<DetailsControllerInstance>();

		// On failure the canvas stays active but other UI is not hidden.
		if (!thisInstance)
		{
			Debug.Log("Error with panel instance.");
			return false;
		}

		// Runs after the details canvas is active. It is spared by the name check below, which is
		// why Init renames the instance.
		HideOtherUI(deactivateOtherUI);

		return true;
	}

	/// <summary>
	/// Hides the other user interface.
	/// </summary>
	public static void HideOtherUI(bool deactivateOtherUI = true)
	{
		Canvas[] canvases = FindObjectsOfType<Canvas>();

		// Replaced on every call. When deactivateOtherUI is false it stays empty, so a later
		// ShowOtherUI restores nothing.
		hiddenCanvases = new List<Canvas>();

		foreach(Canvas canvas in canvases)
		{
			if (canvas.name == GAMEOBJECT_NAME)
				continue;

			// A nested canvas whose parent was already deactivated earlier in this loop is
			// skipped. Reactivating the parent brings it back.
			if (canvas.gameObject.activeInHierarchy)
			{
				// Deactivate all menus apart from spearheaded one
				if ( deactivateOtherUI )
				{
					canvas.gameObject.SetActive(false);
					hiddenCanvases.Add(canvas);
				}
			}
		}

	}

	// ========================================================================
	/// <summary>
	/// Shows the details.
	/// </summary>
	/// <param name="title">Title.</param>
	/// <param name="details">Details.</param>
	public static void ShowDetails(string title, string details, string texture_path = "", Utils.TextureType type = Utils.TextureType.Equipment, bool showSellButton = false, long inventoryId = -1, SellCallBack sellCallBack = null)
	{
		// Init runs only when the panel is not visible, so an open panel is reused and its hidden
		// list is kept.
		if (!thisCanvas || !thisCanvas.activeInHierarchy)
		{
			bool success = Init();

			if (!success) return;
		}

		// Apply to UI
		thisInstance.ShowDetails(title, details, texture_path, type, showSellButton, inventoryId, sellCallBack);

	}

	public static void ShowInventoryDetails(long inventoryId, SellCallBack sellCallBack = null)
	{
		if (!thisCanvas || !thisCanvas.activeInHierarchy)
		{
			bool success = Init();

			if (!success) return;
		}

		thisInstance.ShowInventoryDetails(inventoryId, sellCallBack);
	}

    /// <summary>
    /// Shows item details using an Item object.
    /// </summary>
    public static void ShowItemDetails(Item item)
    {
        if (!thisCanvas || !thisCanvas.activeInHierarchy)
        {
            bool success = Init();

            if (!success) return;
        }

        thisInstance.ShowGenericItemDetails(item);
    }

	// ========================================================================
	/// <summary>
	/// Resets the other user interface list.
	/// </summary>
	private static void ResetOtherUIList()
	{
		hiddenCanvases = new List<Canvas>();
	}

	/// <summary>
	/// Shows the other user interface.
	/// </summary>
	public static void ShowOtherUI()
	{

		// Check that hiddenCanvases is valid
		if (hiddenCanvases == null)
		{
			return;
		}

		// Go through list and reactivate
		foreach (Canvas canvas in hiddenCanvases)
		{
			// Unity's null check skips canvases destroyed while they were hidden.
			if (canvas != null)
			{
				canvas.gameObject.SetActive(true);
			}
		}

		// Reset Hidden Canvas list
		ResetOtherUIList();
	}

	// ========================================================================
	/// <summary>
	/// Hide this Instance.
	/// </summary>
	public static void Hide()
	{
		// Check if this instance has been initalized?
		if (thisCanvas == null)
		{
			return;
		}

		// Re-show the other UI
		ShowOtherUI();

		// Other UI is restored before the details canvas is hidden. Calling Hide before Init does
		// nothing.
		thisCanvas.SetActive(false);
	}

}
