/*
 * Any pointer press on this object hides the explore controller's target panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapPanHideTargetPanel : MonoBehaviour, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData data)
    {
        CombinedExploreController.current.HideTargetPanel();
    }
}
