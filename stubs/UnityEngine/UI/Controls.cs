// Stand-in for Unity's UI (UnityEngine.UI/Events/EventSystems), engine not available here: values held, nothing drawn.
// This file: Selectable, Button, Toggle, Slider, InputField, ScrollRect, LayoutElement, CanvasScaler.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public Transition transition { get; set; } = Transition.ColorTint;
		public bool interactable { get; set; } = true;
		public virtual bool IsInteractable() { return interactable; }
	}

	// A click (OnPointerClick with the left button) on an active, interactable button invokes onClick.
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
	}

	// isOn fires onValueChanged when it changes; a click flips it.
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_IsOn;
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	// value stays within minValue..maxValue and fires onValueChanged when it changes.
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		SliderEvent m_OnValueChanged = new SliderEvent();
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public RectTransform handleRect { get; set; }
		public RectTransform fillRect { get; set; }
		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;

		float m_Value;
		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	// text keeps to characterLimit (0 = none), shows in textComponent and fires onValueChanged when it changes.
	// ActivateInputField starts editing; DeactivateInputField ends it and fires onEndEdit.
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }

		OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		SubmitEvent m_OnEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public Text textComponent { get; set; }
		public bool isFocused { get; private set; }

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

		public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			onEndEdit.Invoke(m_Text);
		}
	}

	// Scroll position is the content's anchoredPosition, taken as an offset from its rest place at the top left of the
	// view: y grows when scrolled down, x shrinks when scrolled right. verticalNormalizedPosition 1 = top, 0 = bottom.
	// OnDrag moves the content by the pointer's delta; LateUpdate moves it on by velocity (inertia) and, unless
	// Unrestricted, puts it back within range at once (no elastic animation).
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public Vector2 velocity { get; set; }
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		bool m_Dragging;
		Vector2 m_Normalized = new Vector2(0f, 1f);    // held while there is no content

		RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }
		// How far the content can scroll on an axis (content size - view size).
		float Range(int axis)
		{
			float view = viewRect == null ? 0f : (axis == 0 ? viewRect.rect.width : viewRect.rect.height);
			return (axis == 0 ? content.rect.width : content.rect.height) - view;
		}

		public float horizontalNormalizedPosition
		{
			get
			{
				if (content == null) return m_Normalized.x;
				float range = Range(0), x = -content.anchoredPosition.x;
				return range > 0 ? x / range : (x > range ? 1f : 0f);
			}
			set { SetNormalizedPosition(value, 0); }
		}
		public float verticalNormalizedPosition
		{
			get
			{
				if (content == null) return m_Normalized.y;
				float range = Range(1), y = content.anchoredPosition.y;
				return range > 0 ? 1f - y / range : (y < range ? 1f : 0f);
			}
			set { SetNormalizedPosition(value, 1); }
		}
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (content == null)
			{
				if (m_Normalized[axis] == value) return;
				m_Normalized[axis] = value;
				onValueChanged.Invoke(m_Normalized);
				return;
			}
			Vector2 pos = content.anchoredPosition;
			if (axis == 0) pos.x = -value * Range(0); else pos.y = (1f - value) * Range(1);
			SetContentAnchoredPosition(pos);
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			if (position == content.anchoredPosition) return;
			content.anchoredPosition = position;
			onValueChanged.Invoke(normalizedPosition);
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
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
			Vector2 delta = eventData.delta;
			if (!horizontal) delta.x = 0;
			if (!vertical) delta.y = 0;
			Vector2 pos = content.anchoredPosition + delta;
			if (movementType == MovementType.Clamped) pos = Clamp(pos);
			SetContentAnchoredPosition(pos);
			if (inertia) velocity = delta / Mathf.Max(Time.deltaTime, 0.001f);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}

		protected virtual void LateUpdate()
		{
			if (content == null || m_Dragging) return;
			Vector2 pos = content.anchoredPosition, v = velocity;
			if (!inertia) v = Vector2.zero;
			if (v != Vector2.zero)
			{
				pos += v * Time.deltaTime;
				v *= Mathf.Pow(decelerationRate, Time.deltaTime);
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
