// Stand-in for Unity's serialization of components (engine not available here): Instantiate copies a GameObject tree
// with its components and their serialized fields, pointing references inside the tree at the copies, then wakes the
// active copies; a new component gets Unity's serialized defaults ("" strings, empty arrays/lists, [Serializable] objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				var copy = (Object)memberwiseClone.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CopyTree(srcRoot, null, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
			Engine.roots.Add(root);
			if (root.activeInHierarchy) Engine.Activate(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.CopyFrom(src.transform);
			g.transform.parentT = parent;
			if (parent != null) parent.children.Add(g.transform);
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				FillDefaults(copy);
				g.AttachRaw(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledRaw(b.enabled);
				map[c] = copy;
			}
			foreach (var ch in src.transform.children) CopyTree(ch.gameObject, g.transform, map);
			return g;
		}

		// Unity's serializer leaves no serialized string, array, list or [Serializable] object field null.
		internal static void FillDefaults(object o, int depth = 0)
		{
			if (depth > 7) return;
			for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					var ft = f.FieldType;
					if (f.GetValue(o) != null || !Serialized(ft) || ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || (ft.IsArray && ft.GetArrayRank() != 1)) continue;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (!ft.IsAbstract && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						var v = Activator.CreateInstance(ft, true);
						f.SetValue(o, v);
						if (!ft.IsGenericType) FillDefaults(v, depth + 1);
					}
				}
		}

		// Unity copies what it serializes: public or [SerializeField] fields (all fields of the engine's own types).
		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engineType) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!engineType && (f.IsDefined(typeof(NonSerializedAttribute), false) || !Serialized(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static bool Serialized(Type t) =>
			t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
			|| (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			|| (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
			if (map.TryGetValue(v, out var done)) return done;
			var type = v.GetType();
			if (v is Array a)
			{
				var copy = Array.CreateInstance(type.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[v] = copy;
				foreach (var e in (IList)v) copy.Add(CopyValue(e, map));
				return copy;
			}
			if (type.IsValueType || type.Assembly == typeof(object).Assembly || !(type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly)) return v;
			var clone = memberwiseClone.Invoke(v, null);
			map[v] = clone;
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(clone, CopyValue(f.GetValue(v), map));
			return clone;
		}
	}
}
