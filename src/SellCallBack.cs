/// <summary>
/// What the details panel's sell button does with the item it shows: the screen that offered the
/// sale (storage, which keeps the selling rules and the server call) sells the inventory entry
/// inventoryId. Passed through DetailsController; null offers no sale.
/// </summary>
public delegate void SellCallBack(long inventoryId);
