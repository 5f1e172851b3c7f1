// Stand-in for Unity's player loop, Time and Debug (engine not available here): EngineHost is the
// stand-in-only handle the host (player, tests) uses to step frames; Engine keeps the scene and runs lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static bool QuitRequested { get; internal set; }
		public static void Step(float deltaTime = 1f / 60f) => Engine.Step(deltaTime);
		// Steps frames until done() or maxFrames; between frames the requests in flight get to answer (up to 5 s of real time each).
		public static bool RunUntil(Func<bool> done, int maxFrames = 3000, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < maxFrames && !done(); i++) { Step(deltaTime); if (!WWW.WaitForAnswer()) Thread.Sleep(1); }
			return done();
		}
		public static void Pause(bool paused)
		{
			foreach (var mb in Engine.ActiveBehaviours()) Engine.Call(mb, "OnApplicationPause", paused);
		}
		public static void PressKey(KeyCode key) => Input.pending.Add(key);
		public static void Reset()
		{
			foreach (var g in Engine.roots.ToArray()) Engine.DestroyNow(g);
			Engine.roots.Clear(); Engine.pendingDestroy.Clear(); Engine.coroutines.Clear();
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f; Time.frameCount = 0;
			Resources.registered.Clear();
			Input.pending.Clear(); Input.down.Clear();
			PlayerPrefs.values = null;
			Application.OpenedUrls.Clear();
			Application.ClearLogHandlers();
			AndroidJavaObject.DeviceState.Clear();
			QuitRequested = false;
		}
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static IEnumerable<GameObject> Subtree(GameObject g)
		{
			yield return g;
			foreach (var c in g.transform.children.ToArray())
				foreach (var d in Subtree(c.gameObject)) yield return d;
		}
		internal static IEnumerable<GameObject> AllGameObjects() => roots.ToArray().SelectMany(Subtree);
		internal static List<MonoBehaviour> ActiveBehaviours() =>
			AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken).ToList();

		internal static void Activate(GameObject g)
		{
			foreach (var d in Subtree(g).ToArray())
				if (d.activeInHierarchy)
					foreach (var mb in d.components.OfType<MonoBehaviour>().ToArray())
						if (!mb.destroyed && d.activeInHierarchy) mb.Activate();
		}
		internal static void Deactivate(GameObject g)
		{
			foreach (var d in Subtree(g).ToArray())
				if (d.activeInHierarchy)
					foreach (var mb in d.components.OfType<MonoBehaviour>().ToArray()) mb.Deactivate(true);
		}

		internal static void ScheduleDestroy(Object o, float at)
		{
			if (!pendingDestroy.Exists(p => ReferenceEquals(p.Key, o))) pendingDestroy.Add(new KeyValuePair<Object, float>(o, at));
		}
		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Deactivate(g);
				var all = Subtree(g).ToList();
				foreach (var d in all)
					foreach (var mb in d.components.OfType<MonoBehaviour>().ToArray()) EndBehaviour(mb);
				if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform); else roots.Remove(g);
				foreach (var d in all) { d.destroyed = true; foreach (var c in d.components) c.destroyed = true; }
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb) { mb.Deactivate(true); EndBehaviour(mb); }
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}
		static void EndBehaviour(MonoBehaviour mb)
		{
			mb.StopAllCoroutines();
			if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
			mb.destroyed = true;
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			int want = withArg ? 1 : 0;
			if (methods.TryGetValue((type, name, want), out var found)) return found;
			MethodInfo other = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == want) { found = m; break; }
					if (n <= 1 && other == null) other = m;
				}
			found = found ?? other;
			methods[(type, name, want)] = found;
			return found;
		}
		// Calls the named method (any visibility) if the behaviour has one; a returned IEnumerator runs as a coroutine.
		internal static bool Call(MonoBehaviour mb, string name, object arg = null)
		{
			var m = FindMethod(mb.GetType(), name, arg != null);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void Step(float dt)
		{
			Time.deltaTime = dt; Time.time += dt; Time.realtimeSinceStartup += dt; Time.frameCount++;
			Input.down.Clear(); Input.down.UnionWith(Input.pending); Input.pending.Clear();
			for (int round = 0; round < 10; round++)
			{
				var fresh = ActiveBehaviours().Where(m => !m.started).ToList();
				if (fresh.Count == 0) break;
				foreach (var mb in fresh)
					if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
			}
			RunMessage("Update");
			foreach (var c in coroutines.ToArray()) if (!c.done && !c.endOfFrame) c.Advance(true);
			RunMessage("LateUpdate");
			foreach (var p in pendingDestroy.ToArray())
				if (p.Value <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
			foreach (var c in coroutines.ToArray()) if (!c.done && c.endOfFrame) c.Advance(false);
			coroutines.RemoveAll(c => c.done);
		}
		static void RunMessage(string name)
		{
			foreach (var mb in ActiveBehaviours())
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed && FindMethod(mb.GetType(), name, false) != null) Call(mb, name);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static void Write(LogType type, string text, string stack)
		{
			Console.Error.WriteLine("[" + type + "] " + text);
			Application.RaiseLog(text, stack ?? "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", null);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
	}
}
