/*
 * Instantiates prefabs under a parent and strips Unity's "(Clone)" suffix, so the child carries
 * the prefab's own name. FindOrCreate and Find depend on this to locate the child by the last
 * segment of a resource path.
 */
using System;
using UnityEngine;

public class PrefabUtil
{
	public static T Create<T>(GameObject prefab, Transform parent, bool worldPositionStays = false) {
		GameObject obj = GameObject.Instantiate(prefab) as GameObject;
		Transform trans = obj.transform;
		trans.name = trans.name.Replace ("(Clone)", string.Empty);
		trans.SetParent (parent, worldPositionStays);
		return trans.GetComponent<T> ();
	}
	
	public static Transform Create(GameObject prefab, Transform parent, bool worldPositionStays = false) {
		GameObject obj = GameObject.Instantiate(prefab) as GameObject;
		Transform trans = obj.transform;
		trans.name = trans.name.Replace("(Clone)",string.Empty);
		trans.SetParent(parent, worldPositionStays);
		return trans;
	}

	public static Transform Create(Transform prefab, Transform parent, bool worldPositionStays = false) {
		Transform trans = GameObject.Instantiate(prefab) as Transform;
		trans.name = trans.name.Replace("(Clone)",string.Empty);
		trans.SetParent(parent, worldPositionStays);
		return trans;
	}

	/// <summary>
	/// Loads the prefab from a Resources path and returns component T from the new instance's root
	/// object.
	/// </summary>
	public static T Create<T>(string prefabName, Transform parent, bool worldPositionStays = false) {
		GameObject pref = Resources.Load (prefabName) as GameObject;
		return Create<T> (pref,parent,worldPositionStays);
	}
	
	public static Transform Create(string prefabName, Transform parent, bool worldPositionStays = false) {
		Transform prefab = Resources.Load<Transform> (prefabName);
		return Create(prefab, parent, worldPositionStays);
	}

	/// <summary>
	/// For "UI/Dialog" it looks for a direct child named "Dialog" under parent and creates it from
	/// Resources only when absent, so repeated calls reuse one instance; a null parent yields
	/// default(T).
	/// </summary>
	public static T FindOrCreate<T>(string prefabName, Transform parent, bool worldPositionStays = false) {
		if (parent == null) {
			return default(T);
		}
		string[] prefabs = prefabName.Split ('/');
		Transform target = parent.Find (prefabs [prefabs.Length - 1]);
		if (target == null) {
			return Create<T> (prefabName, parent, worldPositionStays);
		} else {
			return target.GetComponent<T> ();
		}
	}

	/// <summary>
	/// Does the same lookup without creating anything, and returns default(T) when the parent or
	/// the child is missing.
	/// </summary>
	public static T Find<T>(string prefabName, Transform parent) {
		if (parent == null) {
			return default(T);
		}
		string[] prefabs = prefabName.Split ('/');
		Transform target = parent.Find (prefabs [prefabs.Length - 1]);
		if (target == null) {
			return default(T);
		} else {
			return target.GetComponent<T> ();
		}
	}
}
