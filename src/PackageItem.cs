/// <summary>
/// A pack of the unobtainium store: the store product id, the title and the fallback price shown
/// when the store gives no usable price, and the unobtainium it holds. additional and bonus are
/// the "+N" and "X% more" labels; null hides them.
/// </summary>
public class PackageItem
{
	public string id;
	public string title;
	public string cost;
	public string additional;
	public string bonus;
	public int packageValue;
	public int packageBonus;
}
