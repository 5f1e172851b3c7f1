// Stand-in for Unity's UnityEngine.Object, Component, Behaviour and GameObject (engine not available here):
// a real object tree with Unity's null rule, components, activation, Find, messages, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		string objName = "";
		internal bool destroyed;

		public virtual string name { get => objName; set => objName = value; }
		public override string ToString() => this == null ? "null" : name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
		public override int GetHashCode() => id;

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			if (!Alive(a)) return !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		public static Object Instantiate(Object original) => Cloner.Clone(original);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			Engine.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

		public static T FindObjectOfType<T>() where T : Object =>
			Engine.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
				.FirstOrDefault(c => !(c is Behaviour b) || b.enabled);
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go.name; set => go.name = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && !destroyed)
				{
					if (value) mb.Activate(); else mb.Deactivate(false);
				}
			}
		}
		internal void SetEnabledRaw(bool value) => isEnabled = value;
		public bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			bool rect = types.Contains(typeof(RectTransform));
			AttachRaw(rect ? new RectTransform() : new Transform());
			Engine.roots.Add(this);
			foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}
		// Used by Instantiate: an object without a scene entry yet.
		internal GameObject(string name, bool rect, bool isActive)
		{
			this.name = name; active = isActive;
			AttachRaw(rect ? new RectTransform() : new Transform());
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		internal void AttachRaw(Component c)
		{
			c.go = this;
			if (c is Transform t)
			{
				if (transform != null)
				{
					t.TakePlace(transform);
					components[components.IndexOf(transform)] = t;
					transform.destroyed = true;
				}
				else components.Insert(0, t);
				transform = t;
			}
			else components.Add(c);
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			if (!value && was) Engine.Deactivate(this);
			active = value;
			if (value && !was && activeInHierarchy) Engine.Activate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			if (type == typeof(RectTransform))
			{
				if (transform is RectTransform r) return r;
				var rt = new RectTransform();
				AttachRaw(rt);
				return rt;
			}
			foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillDefaults(c);
			AttachRaw(c);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			Engine.Subtree(this).Where(g => includeInactive || g.activeInHierarchy)
				.SelectMany(g => g.components).Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T c) return c;
			return default;
		}

		// Calls the named method (any visibility) on every MonoBehaviour of an active object, as Unity does.
		public void SendMessage(string methodName, object value)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) received |= Engine.Call(mb, methodName, value);
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			var starts = rooted ? Engine.roots.AsEnumerable() : Engine.AllGameObjects();
			foreach (var g in starts.ToArray())
			{
				if (g.name != parts[0] || !g.activeInHierarchy) continue;
				if (parts.Length == 1) return g;
				var t = g.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}
}
