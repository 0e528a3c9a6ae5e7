/// <summary>
/// The premium-currency store under the name the other screens use when they offer it (a price
/// in unobtainium the player can't pay, the back button's check for an open store): it is the
/// unobtainium store of IAPManager, whose Show and isActive it hands on.
/// </summary>
public class PurchaseController : IAPManager
{
}
