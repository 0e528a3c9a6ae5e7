// Stand-in for the native share sheet (ShareController): this device has no app to share to, so
// a share prints what was asked and shares nothing.
using UnityEngine;

public class ShareController
{
	public static readonly ShareController current = new ShareController();

	public void ShareImage(string subject, string text)
	{
		Debug.Log("Share: \"" + subject + "\" (" + text + ") asked; no app to share to");
	}
}
