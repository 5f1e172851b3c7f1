// Stand-in for Unity's UI (UnityEngine.UI/Events/EventSystems), engine not available here: values held, nothing drawn.
// This file: Selectable, Button, Toggle, Slider, InputField, ScrollRect, LayoutElement, CanvasScaler.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint }

		public Transition transition { get; set; } = Transition.ColorTint;
		public bool interactable { get; set; } = true;
	}

	// No pointer input here: onClick runs its listeners when the host invokes it.
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	// isOn fires onValueChanged when it changes.
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_IsOn;
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	// value stays within 0..1 and fires onValueChanged when it changes.
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public RectTransform handleRect { get; set; }
		public RectTransform fillRect { get; set; }

		float m_Value;
		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	// text keeps to characterLimit (0 = none), shows in textComponent and fires onValueChanged when it changes.
	// No keyboard here: ActivateInputField starts no editing, so onEndEdit only holds its listeners.
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public Text textComponent { get; set; }

		string m_Text = "";
		public string text
		{
			get { return m_Text; }
			set
			{
				if (value == null) value = "";
				if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
				if (m_Text == value) return;
				m_Text = value;
				if (textComponent != null) textComponent.text = value;
				onValueChanged.Invoke(value);
			}
		}

		int m_CharacterLimit;
		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set { m_CharacterLimit = Mathf.Max(0, value); text = m_Text; }
		}

		public void ActivateInputField() { }
	}

	// Scroll position is the content's anchoredPosition, taken as an offset from its rest place at the top left of the
	// view: y grows when scrolled down, x shrinks when scrolled right. verticalNormalizedPosition 1 = top, 0 = bottom.
	// OnDrag moves the content by the pointer's delta; LateUpdate moves it on by velocity (inertia) and, unless
	// Unrestricted, puts it back within range at once (no elastic animation).
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public Vector2 velocity { get; set; }

		bool m_Dragging;
		float m_Vertical = 1f;    // verticalNormalizedPosition, held while there is no content

		// How far the content can scroll on an axis (content size - view size).
		float Range(int axis)
		{
			Rect view = ((RectTransform)transform).rect;
			return axis == 0 ? content.rect.width - view.width : content.rect.height - view.height;
		}

		public float verticalNormalizedPosition
		{
			get
			{
				if (content == null) return m_Vertical;
				float range = Range(1), y = content.anchoredPosition.y;
				return range > 0 ? 1f - y / range : (y < range ? 1f : 0f);
			}
			set
			{
				if (content == null) m_Vertical = value;
				else SetContentAnchoredPosition(new Vector2(content.anchoredPosition.x, (1f - value) * Range(1)));
			}
		}

		void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			content.anchoredPosition = position;
		}

		Vector2 Clamp(Vector2 pos)
		{
			pos.x = Mathf.Clamp(pos.x, -Mathf.Max(0f, Range(0)), 0f);
			pos.y = Mathf.Clamp(pos.y, 0f, Mathf.Max(0f, Range(1)));
			return pos;
		}

		public virtual void StopMovement() { velocity = Vector2.zero; }

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (isActiveAndEnabled) m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || !isActiveAndEnabled || content == null) return;
			Vector2 delta = eventData.delta;
			if (!horizontal) delta.x = 0;
			if (!vertical) delta.y = 0;
			Vector2 pos = content.anchoredPosition + delta;
			if (movementType == MovementType.Clamped) pos = Clamp(pos);
			SetContentAnchoredPosition(pos);
			velocity = delta / Mathf.Max(Time.deltaTime, 0.001f);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

		protected virtual void LateUpdate()
		{
			if (content == null || m_Dragging) return;
			Vector2 pos = content.anchoredPosition, v = velocity;
			if (v != Vector2.zero)
			{
				pos += v * Time.deltaTime;
				v *= Mathf.Pow(0.135f, Time.deltaTime);    // Unity's default deceleration rate
				if (v.magnitude < 1f) v = Vector2.zero;
			}
			if (movementType != MovementType.Unrestricted)
			{
				Vector2 clamped = Clamp(pos);
				if (clamped.x != pos.x) v.x = 0;
				if (clamped.y != pos.y) v.y = 0;
				pos = clamped;
			}
			velocity = v;
			SetContentAnchoredPosition(pos);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public virtual float flexibleHeight { get; set; } = -1f;
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}
}
