// Stand-in for UnityEngine.UI: the components keep their state (text, sprite, value, alpha...)
// and draw nothing. Button and Toggle answer a click as Unity's do.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;

		/// <summary>Fades are instant here: the end value is set at once.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			color = new Color(color.r, color.g, color.b, alpha);
		}

		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text = string.Empty;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;

		public void SetNativeSize() { }
	}

	public struct ColorBlock
	{
		public Color normalColor;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white };
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : Events.UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (interactable && isActiveAndEnabled) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : Events.UnityEvent<bool> { }

		public bool isOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!interactable || !isActiveAndEnabled) return;
			isOn = !isOn;
			onValueChanged.Invoke(isOn);
		}
	}

	public class Slider : Selectable
	{
		public float minValue;
		public float maxValue = 1f;
		float current;
		RectTransform fill;

		/// <summary>The bar's fill; a slider standing for an unwritten scene object has a blank "Fill".</summary>
		public RectTransform fillRect
		{
			get
			{
				if (fill == null && gameObject != null && gameObject.isPlaceholder) fill = (RectTransform)transform.Find("Fill");
				return fill;
			}
			set { fill = value; }
		}

		/// <summary>Kept between minValue and maxValue, as Unity's slider does.</summary>
		public float value
		{
			get { return current; }
			set { current = Mathf.Clamp(value, minValue, maxValue); }
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;

		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
		}
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}
