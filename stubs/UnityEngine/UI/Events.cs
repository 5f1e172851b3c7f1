// Stand-in for Unity's UI (UnityEngine.UI/Events/EventSystems), engine not available here: values held, nothing drawn.
// This file: UnityEngine.Events (UnityAction delegates, UnityEvent with listeners added in code).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Listeners added in code are kept outside the event's fields, so that Instantiate does not copy them (as in Unity).
	public abstract class UnityEventBase
	{
		static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
		List<Delegate> Listeners { get { return s_Listeners.GetOrCreateValue(this); } }

		protected void Add(Delegate call) { if (call != null) Listeners.Add(call); }
		public void RemoveAllListeners() { Listeners.Clear(); }
		// A copy, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Calls() { return Listeners.ToArray(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { foreach (UnityAction call in Calls()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
	}
}
