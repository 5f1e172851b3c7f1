// Stand-in for DOTween (DG.Tweening), written from the scripts' calls: the settings chained on a
// tween (SetEase, SetDelay, SetLoops, OnStart, OnComplete) and the shortcuts on engine components
// (DOScale, DOAnchorPos/X/Y, DOFade, DOColor, DOKill, DOComplete).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

		// loops: how many times it plays (-1 = forever).
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Tweener.Make(target, () => target.localScale, v => target.localScale = v, duration,
				(a, p) => new Vector3(Tweener.Lerp(a.x, endValue.x, p), Tweener.Lerp(a.y, endValue.y, p), Tweener.Lerp(a.z, endValue.z, p)));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Tweener.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, duration,
				(a, p) => new Vector2(Tweener.Lerp(a.x, endValue.x, p), Tweener.Lerp(a.y, endValue.y, p)));
		}

		// Moves only x (y is left to whatever else changes it).
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Tweener.Make(target, () => target.anchoredPosition.x,
				x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), duration,
				(a, p) => Tweener.Lerp(a, endValue, p));
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Tweener.Make(target, () => target.anchoredPosition.y,
				y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), duration,
				(a, p) => Tweener.Lerp(a, endValue, p));
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return Tweener.Make(target, () => target.color, c => target.color = c, duration,
				(a, p) => Tweener.Alpha(target.color, a.a, endValue, p));
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return Tweener.Make(target, () => target.color, c => target.color = c, duration,
				(a, p) => new Color(Tweener.Lerp(a.r, endValue.r, p), Tweener.Lerp(a.g, endValue.g, p),
					Tweener.Lerp(a.b, endValue.b, p), Tweener.Lerp(a.a, endValue.a, p)));
		}

		// Kills the component's running tweens (completing them first if asked); returns how many.
		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

		// Sends the component's running tweens to their end (OnComplete called) and kills them.
		public static int DOComplete(this Component target) { return DOTween.Kill(target, true, true); }
	}
}
