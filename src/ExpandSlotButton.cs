using UnityEngine;

/// <summary>
/// The button after the last slot of a storage panel; StorageController tells it which storage
/// (parts or crew) the panel shows.
/// </summary>
public class ExpandSlotButton : MonoBehaviour
{
	public StorageController.StorageType storageType;
}
