// Stand-in for Stan's Assets' Google Analytics: nothing is sent; each screen view is printed.
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	public void SendView(string screen)
	{
		Debug.Log("Analytics: view " + screen);
	}
}
