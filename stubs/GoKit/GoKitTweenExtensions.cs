// Stand-in for GoKit's Transform tween extensions: scaleTo eases a transform's scale to a value
// (or by it, when relative) over a duration of scaled game time, stepped in LateUpdate by a
// helper component on the object; a newer scaleTo on the same object replaces the running one.
using UnityEngine;

public static class GoKitTweenExtensions
{
	public static void scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative)
	{
		GoScaleTween tween = self.gameObject.GetComponent<GoScaleTween>();
		if (tween == null) tween = self.gameObject.AddComponent<GoScaleTween>();
		tween.Begin(duration, isRelative ? self.localScale + endValue : endValue);
	}
}

public class GoScaleTween : MonoBehaviour
{
	Vector3 from, to;
	float duration, elapsed;
	bool running;

	internal void Begin(float duration, Vector3 to)
	{
		from = transform.localScale;
		this.to = to;
		this.duration = duration;
		elapsed = 0f;
		running = true;
	}

	void LateUpdate()
	{
		if (!running) return;
		elapsed += Time.deltaTime;
		float t = duration <= 0f ? 1f : Mathf.Clamp(elapsed / duration, 0f, 1f);
		transform.localScale = Vector3.Lerp(from, to, t);
		if (t >= 1f) running = false;
	}
}
