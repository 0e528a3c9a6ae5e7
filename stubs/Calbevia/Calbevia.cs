// Stand-in for the Calbevia publisher SDK's overlay (its community and support screens). A device
// without the SDK never opens it, so it is always closed; a request to close it is printed.
using UnityEngine;

public class Calbevia : MonoBehaviour
{
	static Calbevia instance;

	/// <summary>The SDK's object, made on first use and kept across scenes.</summary>
	public static Calbevia Instance
	{
		get {
			if (instance == null) {
				GameObject go = new GameObject("Calbevia");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Calbevia>();
			}
			return instance;
		}
	}

	/// <summary>Whether the overlay is showing.</summary>
	public bool isOpen;

	public void Close()
	{
		Debug.Log("Calbevia.Close");
		isOpen = false;
	}
}
