// Stand-in for DOTween (DG.Tweening), written from the scripts' calls: Tween (the timing core with
// delay, loops and OnStart/OnComplete), Tweener (moves one value from where it is to an end value
// with easing) and Sequence (child tweens, intervals and callbacks placed one after another).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object target;
		internal float delay, duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onStart, onComplete;
		internal bool active = true, initialized, completed;
		internal float elapsed;

		// Time from its start (delay included) to its end; a sequence places its children by it.
		internal float FullDuration { get { return delay + duration * Math.Max(loops, 1); } }

		internal bool TargetDestroyed()
		{
			var o = target as UnityEngine.Object;
			return (object)o != null && o == null;
		}

		// Puts the tween at time t since it began (delay included) and fires its callbacks.
		internal void Goto(float t)
		{
			if (completed || t < delay) return;
			if (!initialized)
			{
				initialized = true;
				Startup();
				if (onStart != null) onStart();
			}
			float local = t - delay;
			if (duration <= 0 || (loops >= 0 && local >= duration * loops))
			{
				Render(Math.Max(loops, 1) - 1, Math.Max(duration, 0));
				completed = true;
				if (onComplete != null) onComplete();
				return;
			}
			int loop = (int)(local / duration);
			Render(loop, local - loop * duration);
		}

		// Jumps to the end (OnComplete included); infinite loops have no end.
		internal void Complete()
		{
			if (loops < 0 || completed) return;
			Goto(FullDuration);
		}

		internal abstract void Startup();
		internal abstract void Render(int loop, float time);
		internal abstract void Rewind();
	}

	public sealed class Tweener : Tween
	{
		Action startup;
		Action<float> apply;

		// Makes a running tween; lerp(startValue, p) gives the value at eased progress p (may pass 0..1).
		internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, float duration, Func<T, float, T> lerp)
		{
			var t = new Tweener();
			T start = default(T);
			t.target = target;
			t.duration = duration;
			t.startup = () => start = getter();
			t.apply = p => setter(lerp(start, p));
			DOTween.Add(t);
			return t;
		}

		internal static float Lerp(float a, float b, float p) { return a + (b - a) * p; }

		internal static UnityEngine.Color Alpha(UnityEngine.Color c, float from, float to, float p)
		{
			return new UnityEngine.Color(c.r, c.g, c.b, Lerp(from, to, p));
		}

		internal override void Startup() { startup(); }

		internal override void Render(int loop, float time)
		{
			if (TargetDestroyed()) return;
			float p = duration > 0 ? time / duration : 1;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
			apply(Evaluate(ease, p));
		}

		internal override void Rewind()
		{
			if (initialized && !TargetDestroyed()) apply(Evaluate(ease, 0));
			completed = false;
		}

		static float Evaluate(Ease ease, float p)
		{
			const float s = 1.70158f, s2 = s * 1.525f;
			switch (ease)
			{
				case Ease.InSine: return 1 - MathF.Cos(p * MathF.PI / 2);
				case Ease.OutSine: return MathF.Sin(p * MathF.PI / 2);
				case Ease.InQuad: return p * p;
				case Ease.OutQuad: return p * (2 - p);
				case Ease.OutCubic: return 1 + (p - 1) * (p - 1) * (p - 1);
				case Ease.InOutCubic: return p < 0.5f ? 4 * p * p * p : 1 - MathF.Pow(2 - 2 * p, 3) / 2;
				case Ease.OutQuart: return 1 - MathF.Pow(1 - p, 4);
				case Ease.InExpo: return p <= 0 ? 0 : MathF.Pow(2, 10 * (p - 1));
				case Ease.OutExpo: return p >= 1 ? 1 : 1 - MathF.Pow(2, -10 * p);
				case Ease.InOutExpo:
					if (p <= 0 || p >= 1) return p <= 0 ? 0 : 1;
					return p < 0.5f ? MathF.Pow(2, 20 * p - 10) / 2 : (2 - MathF.Pow(2, 10 - 20 * p)) / 2;
				case Ease.OutBack: return 1 + (s + 1) * MathF.Pow(p - 1, 3) + s * (p - 1) * (p - 1);
				case Ease.InOutBack:
					return p < 0.5f
						? (2 * p) * (2 * p) * ((s2 + 1) * 2 * p - s2) / 2
						: ((2 * p - 2) * (2 * p - 2) * ((s2 + 1) * (2 * p - 2) + s2) + 2) / 2;
				default: return p;
			}
		}
	}

	public sealed class Sequence : Tween
	{
		// Children in the order added: a tween or a callback, starting at 'at' on the sequence's time.
		sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }

		readonly List<Item> items = new List<Item>();
		int curLoop;

		internal Sequence() { }

		public Sequence Append(Tween t)
		{
			DOTween.Remove(t);
			t.elapsed = 0;
			items.Add(new Item { at = duration, tween = t });
			duration += t.FullDuration;
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			items.Add(new Item { at = duration, callback = callback });
			return this;
		}

		internal override void Startup() { }

		internal override void Render(int loop, float time)
		{
			if (loop != curLoop)
			{
				// A new loop: finish the last one, set the children back to their starts, play again.
				Seek(duration);
				Rewind();
				curLoop = loop;
			}
			Seek(time);
		}

		void Seek(float time)
		{
			foreach (Item it in items)
			{
				if (time < it.at) continue;
				if (it.tween != null) it.tween.Goto(time - it.at);
				else if (!it.fired) { it.fired = true; it.callback(); }
			}
		}

		internal override void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].fired = false;
				if (items[i].tween != null) items[i].tween.Rewind();
			}
			curLoop = 0;
			completed = false;
		}
	}
}
