// Stand-in for the Facebook SDK's FB.API and FBResult. This device has no Facebook: a Graph call
// prints what it was asked and answers with an empty result.
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod
	{
		POST
	}

	public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
	public string Text { get { return string.Empty; } }
}

public static class FB
{
	public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, WWWForm formData)
	{
		Debug.Log("FB.API " + method + " " + query + ": not signed in to Facebook");
		callback?.Invoke(new FBResult());
	}
}
