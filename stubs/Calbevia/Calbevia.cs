// Stand-in for the Calbevia publisher SDK's object: on this device its overlay (the community and
// support screens) is never open, and a texture download it is asked for is printed, not made. Its
// game id, set in the SDK's settings asset, is not in the game's scripts: it is left empty. The
// first use of Instance makes the SDK's object, kept across scenes.
using UnityEngine;
using UnityEngine.UI;

public class Calbevia : MonoBehaviour
{
	static Calbevia instance;

	public string gameId = string.Empty;
	/// <summary>Whether the overlay is showing.</summary>
	public bool isOpen;

	public static Calbevia Instance
	{
		get
		{
			if (instance == null) {
				GameObject go = new GameObject("Calbevia");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Calbevia>();
			}
			return instance;
		}
	}

	public void Close()
	{
		Debug.Log("Calbevia.Close");
		isOpen = false;
	}

	public void GetTexture(RawImage image, string url)
	{
		Debug.Log("Calbevia: texture " + url + " asked; not downloaded");
	}
}
