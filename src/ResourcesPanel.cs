/*
 * Awake registers this panel as the static current instance, so the last one woken is the one
 * other code reaches, and Start fills every field once. UpdateAllDisplay does nothing until
 * GameState.me exists, then runs each per-field update in turn. Gas and premium currency show the
 * number they are given; the other fields reread GameState.me.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar at the top of the menus with the player's credits, mineral, gas and premium currency,
/// and the storage capacities. It shows GameState.me's current amounts, whatever a caller passes.
/// </summary>
public class ResourcesPanel : MonoBehaviour
{
	public static ResourcesPanel current;

	public Text creditsText;
	public Text mineralText;
	public Text gasText;
	public Text premiumCurrencyText;
	public Text creditsCapacityText;
	public Text mineralCapacityText;

	void Awake()
	{
		current = this;
	}

	void Start()
	{
		UpdateAllDisplay();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void UpdateAllDisplay()
	{
		if (GameState.me == null) {
			return;
		}
		UpdateIngameCurrencyDisplay(GameState.me.credits);
		UpdateMineralDisplay(GameState.me.mineral);
		UpdateGasDisplay(GameState.me.gas);
		UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		UpdateIngameCurrencyCapacityDisplay();
		UpdateMineralCapacityDisplay();
	}

	public void UpdateIngameCurrencyDisplay(int credits)
	{
		creditsText.text = Format(GameState.me.credits);
	}

	public void UpdateMineralDisplay(int mineral)
	{
		mineralText.text = Format(GameState.me.mineral);
	}

	public void UpdateGasDisplay(int gas)
	{
		gasText.text = Format(gas);
	}

	public void UpdatePremiumCurrencyDisplay()
	{
		UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
	}

	public void UpdatePremiumCurrencyDisplay(int unobtanium)
	{
		premiumCurrencyText.text = Format(unobtanium);
	}

	public void UpdateIngameCurrencyCapacityDisplay()
	{
		// Prefixed with "/ " so it reads as the limit of the amount.
		creditsCapacityText.text = "/ " + Format(GameState.me.creditsCapacity);
	}

	public void UpdateMineralCapacityDisplay()
	{
		mineralCapacityText.text = "/ " + Format(GameState.me.mineralCapacity);
	}

	/// <summary>
	/// N0 gives whole numbers with the digit grouping of Constants.CULTURE; with comma grouping
	/// 1234567 becomes 1,234,567.
	/// </summary>
	static string Format(int amount)
	{
		return amount.ToString("N0", Constants.CULTURE);
	}
}
