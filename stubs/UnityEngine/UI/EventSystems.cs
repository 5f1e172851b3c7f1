// Stand-in for Unity's UI (UnityEngine.UI/Events/EventSystems), engine not available here: values held, nothing drawn.
// This file: UnityEngine.EventSystems (UIBehaviour, event data, handler interfaces, EventTrigger).
// No input module sends pointer events here: the host calls the handler methods (OnPointerClick, OnDrag...) itself.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	// Base of the UI components; the lifecycle methods are virtual so that subclasses can override them.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
	}

	public class EventSystem : UIBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
	}

	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

	public enum EventTriggerType { Drag = 5, BeginDrag = 13, EndDrag = 14 }

	// Runs the callbacks of its entries whose eventID matches the event handled.
	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		List<Entry> m_Triggers;
		public List<Entry> triggers
		{
			get { if (m_Triggers == null) m_Triggers = new List<Entry>(); return m_Triggers; }
			set { m_Triggers = value; }
		}

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
	}
}
