/*
 * Static front for a purchase panel loaded from Resources. Init creates one inactive instance on
 * first use, keeps it in static fields across calls and caches its IAPManagerInstance component.
 * Show, Hide and Purchase then act on that shared instance, so Purchase expects Init to have run
 * first through Show or ProcessIncompletePurchases.
 */
using UnityEngine;

public class IAPManager : MonoBehaviour
{
    private static IAPManagerInstance thisInstance;
    private static GameObject thisCanvas;

    public static bool isActive
    {
        get
        {
            if (thisCanvas == null)
            {
                return false;
            }
            return thisCanvas.activeInHierarchy;
        }
    }

    private static void Init()
    {
        // A panel that is already active is left as it is, so Init can be called again while the
        // panel is showing.
        if (thisCanvas && thisCanvas.activeInHierarchy)
        {
            return;
        }

        if (thisCanvas == null)
        {
            thisCanvas = Instantiate(Resources.Load("GUI/Panels/IAPManagerInstance")) as GameObject;
            thisCanvas.transform.SetParent(null, false);
            thisCanvas.name = "IAPManagerInstance";
            // The new panel starts inactive, and Show is what activates it.
            thisCanvas.SetActive(false);
        }
        thisInstance = thisCanvas.GetComponent<IAPManagerInstance>();

        if (!thisInstance)
        {
            Debug.Log("Error with panel instance.");
            return;
        }


    }
	

    public static void Show()
    {
        Init();
        thisCanvas.SetActive(true);
        thisInstance.Show();
    }

    public static void Purchase(string productId)
    {
        thisInstance.BuyConsumable(productId);
    }

    public static void Hide()
    {
        if (!thisCanvas)
        {
            return;
        }
        thisCanvas.SetActive(false);
    }

    public static void ProcessIncompletePurchases()
    {
        Init();
    }

    static void OnProcessTransactionDone()
    {
        if (ResourcesPanel.current != null)
        {
            ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
        }
    }
}
