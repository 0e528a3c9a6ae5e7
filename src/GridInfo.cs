using UnityEngine;

/// <summary>
/// Data-only component whose fields are set from the Inspector or other scripts.
/// </summary>
public class GridInfo : MonoBehaviour {

    public bool isTeam;
    public int row;
    public int col;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
