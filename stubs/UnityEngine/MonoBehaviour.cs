// Stand-in for Unity's UnityEngine.MonoBehaviour, coroutines and yield instructions (engine not available here):
// lifecycle messages found by name through reflection, coroutines stepped by the frame loop that EngineHost drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enableCalled;

		public bool useGUILayout { get; set; } = true;

		// Awake (once) then OnEnable, when the behaviour becomes active and enabled.
		internal void Activate()
		{
			if (!awoken) { awoken = true; Engine.Call(this, "Awake"); if (destroyed || !gameObject.activeInHierarchy) return; }
			if (enabled && !enableCalled) { enableCalled = true; Engine.Call(this, "OnEnable"); }
		}
		internal void Deactivate(bool stopCoroutines)
		{
			if (stopCoroutines) StopAllCoroutines();
			if (enableCalled) { enableCalled = false; Engine.Call(this, "OnDisable"); }
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Advance(false);
			return c;
		}
		public Coroutine StartCoroutine(string methodName)
		{
			var m = Engine.FindMethod(GetType(), methodName, false);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { null } : null);
			return StartCoroutine(r);
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
		public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal bool done;
		Coroutine waiter;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitOn; int waitFrame; float waitUntil; internal bool endOfFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

		bool Waiting()
		{
			switch (waitOn)
			{
				case null: return Time.frameCount <= waitFrame;
				case WaitForSeconds _: return Time.time < waitUntil;
				case CustomYieldInstruction y: return y.keepWaiting;
				case Coroutine c: return !c.done;
				default: return Time.frameCount <= waitFrame;
			}
		}

		// Runs the coroutine on until its next yield that must wait; ends it when the routine finishes.
		internal void Advance(bool check)
		{
			if (check && Waiting()) return;
			endOfFrame = false;
			while (!done)
			{
				if (owner == null || !owner.gameObject.activeInHierarchy) { done = true; return; }
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { done = true; Debug.LogException(e); return; }
				if (!more)
				{
					stack.Pop();
					if (stack.Count > 0) continue;
					done = true;
					if (waiter != null && !waiter.done) waiter.Advance(false);
					return;
				}
				var y = top.Current;
				waitOn = y; waitFrame = Time.frameCount;
				switch (y)
				{
					case CustomYieldInstruction _: return;
					case Coroutine c: if (c.done) continue; c.waiter = this; return;
					case IEnumerator e: stack.Push(e); continue;
					case WaitForSeconds w: waitUntil = Time.time + w.seconds; return;
					case WaitForEndOfFrame _: endOfFrame = true; return;
					default: return;
				}
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame { }

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}
	// What Resources.UnloadUnusedAssets returns (the scripts don't wait on it).
	public class AsyncOperation { }
}
