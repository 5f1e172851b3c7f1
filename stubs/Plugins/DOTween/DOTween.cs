// Stand-in for DOTween (DG.Tweening), written from the scripts' calls: the DOTween entry class,
// the Ease and LoopType enums, the callback/getter/setter delegates and the hidden updater that
// advances every running tween once per engine frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { InSine, OutSine, InQuad, OutQuad, OutCubic, InOutCubic, OutQuart, InExpo, OutExpo, InOutExpo, OutBack, InOutBack }

	public enum LoopType { Restart, Yoyo }

	public static class DOTween
	{
		// Running top-level tweens (tweens appended to a sequence are run by it).
		static readonly List<Tween> tweens = new List<Tween>();
		static TweenUpdater updater;

		public static Sequence Sequence()
		{
			var s = new Sequence();
			Add(s);
			return s;
		}

		// Tweens the alpha of a colour reached through getter/setter (no target).
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Tweener.Make(null, getter, setter, duration, (a, p) => Tweener.Alpha(getter(), a.a, endValue, p));
		}

		// True while a tween on this target is alive (waiting for its delay or playing).
		public static bool IsTweening(object targetOrId)
		{
			if (updater == null) tweens.Clear(); // no updater: the host destroyed every object (EngineHost.Reset)
			foreach (Tween t in tweens)
				if (t.active && t.target != null && ReferenceEquals(t.target, targetOrId) && !t.TargetDestroyed()) return true;
			return false;
		}

		// Kills (optionally completing first) the running tweens of a target; returns how many.
		// keepEndless: infinite loops, which have no end, are left running.
		internal static int Kill(object target, bool complete, bool keepEndless = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.target == null || !ReferenceEquals(t.target, target) || (keepEndless && t.loops < 0)) continue;
				if (complete) t.Complete();
				t.active = false;
				n++;
			}
			return n;
		}

		internal static void Add(Tween t)
		{
			if (updater == null)
			{
				// The updater was never made, or the host destroyed every object (EngineHost.Reset):
				// tweens of the old world are dropped with it.
				if ((object)updater != null) tweens.Clear();
				updater = new GameObject("[DOTween]").AddComponent<TweenUpdater>();
			}
			tweens.Add(t);
		}

		internal static void Remove(Tween t) { tweens.Remove(t); }

		internal static void Update(float deltaTime)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active) continue;
				if (t.TargetDestroyed()) { t.active = false; continue; }
				try
				{
					t.elapsed += deltaTime;
					t.Goto(t.elapsed);
				}
				catch (System.Exception e)
				{
					t.active = false;
					Debug.LogError(e);
				}
				if (t.completed) t.active = false;
			}
			tweens.RemoveAll(t => !t.active);
		}
	}

	// The hidden object whose Update drives the tweens on the engine's frame loop.
	internal sealed class TweenUpdater : MonoBehaviour
	{
		void Update() { DOTween.Update(Time.deltaTime); }
	}
}
