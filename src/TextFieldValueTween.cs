/*
 * Animates a UI Text counting from one integer to another with iTween, writing each step with
 * thousands separators.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFieldValueTween : MonoBehaviour{
	public Text textField;

	public void SetValueTo (Text textField, GameObject tweenObj, int currentVal, int newVal, float duration) 
	{
		this.textField = textField;
		// iTween calls UpdateTextAnim by name on tweenObj, so this component must sit on tweenObj.
		// Ignoring time scale lets the count run while the game is paused.
		iTween.ValueTo (tweenObj, iTween.Hash ("name", "valueto", 
		                                       "from", currentVal, 
		                                       "to", newVal, 
		                                       "time", duration, 
		                                       "ignoretimescale", true, 
		                                       "delay", 0, 
		                                       "easeType", iTween.EaseType.linear,
		                                       "onupdate", "UpdateTextAnim",
		                                       "onupdatetarget", tweenObj));
	}

	void UpdateTextAnim(int val){
		// Steps that arrive while this object is inactive are skipped, so the text keeps its last
		// shown value.
		if (textField == null || !gameObject.activeInHierarchy)
			return;

		// With the n0 format and an English culture, 12345 is shown as 12,345.
		textField.text = string.Format("{0:n0}", val);
	}

	void UpdateFloatTextAnim(float val){
		if (textField == null || !gameObject.activeInHierarchy)
			return;
		
		// The n0 format rounds away the fraction, so 1234.6 is shown as 1,235.
		textField.text = string.Format("{0:n0}", val);
	}
}
