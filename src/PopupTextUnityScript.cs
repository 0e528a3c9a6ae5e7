using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds references to the popup's labels, gradients, canvas group and tween target.
/// </summary>
public class PopupTextUnityScript : MonoBehaviour {
	public Text popupMainLabel;
	public Text popupExtraLabel;
	public Gradient popupMainLabelGradient;
	public Gradient popupExtraLabelGradient;
	public CanvasGroup popupCanvasGroup;
	public GameObject tweenTargetPosition;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

}
