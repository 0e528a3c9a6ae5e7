// Stand-in for the Facebook SDK's FB.API and FBResult. This device has no Facebook: a Graph call
// prints what it was asked and answers with an error result.
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST
	}

	public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, WWWForm formData)
	{
		Debug.Log("FB.API " + method + " " + query + ": not signed in to Facebook");
		callback?.Invoke(new FBResult(string.Empty, "Not signed in to Facebook"));
	}
}
