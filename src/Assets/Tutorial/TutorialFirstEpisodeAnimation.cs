/*
 * Builds the first-episode tutorial overlay: Setup finds the overlay's child images, resets their
 * positions and scales, and starts fire-and-forget DOTween sequences whose start delays are fixed
 * in advance, so it finishes in a single coroutine step. The gray backdrop fades in, the circle
 * pops and then pulses, the text and info images appear, and six arrows grow one after another and
 * then pulse. IsFinish is polled each frame to count elapsed time. After 3.3 seconds it reveals
 * the touch image and reports whether the inherited push flag is set.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

class TutorialFirstEpisodeAnimation : TutorialAnimation
{
	/// <summary>
	/// Kept in a field because IsFinish shows this image later; Setup must run first.
	/// </summary>
	Transform	m_TouchImage	= null;
	
	public TutorialFirstEpisodeAnimation()
	{
	}
	
	override public IEnumerator Setup(Transform _Parent)
	{
		// Each child is looked up by exact name, so renaming one in the hierarchy leaves a null
		// Transform and the first use of it throws.
		m_Parent	= _Parent.FindChild("FirstEpisode");
		
		m_TouchImage						= m_Parent.FindChild("TouchImage");
		Transform	_Gray				= m_Parent.FindChild("Gray");
		Transform	_CircleImage		= m_Parent.FindChild("CircleImage");
		Transform	_TextImage			= m_Parent.FindChild("TextImage");
		Transform	_InfoImage			= m_Parent.FindChild("InfoImage");
		Transform	_ArrowImage1		= m_Parent.FindChild("ArrowImage1");
		Transform	_ArrowImage2		= m_Parent.FindChild("ArrowImage2");
		Transform	_ArrowImage3		= m_Parent.FindChild("ArrowImage3");
		Transform	_ArrowImage4		= m_Parent.FindChild("ArrowImage4");
		Transform	_ArrowImage5		= m_Parent.FindChild("ArrowImage5");
		Transform	_ArrowImage6		= m_Parent.FindChild("ArrowImage6");
		
		m_Parent.gameObject.SetActive(true);
		_TextImage.gameObject.SetActive(true);
	
		// On phones the circle, text and first two arrows are pushed lower; tablets keep the
		// authored layout.
		if(Util.isTablet() == false)
		{
			_CircleImage.SetLocalPositionY(-250);
			_TextImage.SetLocalPositionY(-250);
			_ArrowImage1.SetLocalPositionY(-150);
			_ArrowImage2.SetLocalPositionY(-150);
		}
		// Arrows 3 to 6 are deactivated, yet the tweens below still drive their scale.
		_ArrowImage3.gameObject.SetActive(false);
		_ArrowImage4.gameObject.SetActive(false);
		_ArrowImage5.gameObject.SetActive(false);
		_ArrowImage6.gameObject.SetActive(false);
		
		// Stretches the tween durations: a 0.3 s step runs 0.33 s. The hard-coded 0.5 s start
		// delays are not scaled.
		float	_TimeScale = 1.1f;
		
		DOTween.Sequence()
			.Append(_Gray.GetComponent<Graphic>().DOFade(0.7f, 0.5f * _TimeScale));
		
		_CircleImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// Intro bounce from zero scale: starts at 0.5 s, and its steps of 0.33, 0.11, 0.22 and
		// 0.11 s end at 1.27 s.
		DOTween.Sequence()
			.AppendInterval(0.5f)
			.Append(_CircleImage.DOScale(1.20f, 0.3f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.94f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.10f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.96f, 0.1f * _TimeScale).SetEase(Ease.OutSine));
		
		DOTween.Sequence()
			.AppendInterval(0.5f + 0.70000005f * _TimeScale)
			.Append(_CircleImage.DOScale(0.96f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.20f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.90f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.00f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.96f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.SetLoops(-1);
		
		_TextImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// Zero duration makes this an instant pop at 0.5 + 0.4 × 1.1 = 0.94 s, so the OutBack ease
		// has no visible effect.
		DOTween.Sequence()
			.AppendInterval(0.5f + (0.200f + 0.200f) * _TimeScale)
			.Append(_TextImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.0f).SetEase(Ease.OutBack));
		
		_InfoImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		DOTween.Sequence()
			.AppendInterval(0.5f + 0.70000005f * _TimeScale)
			.Append(_InfoImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.0f).SetEase(Ease.OutBack));
		
		// Arrows start flattened on Y, so each grows vertically out of a line.
		_ArrowImage1.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		_ArrowImage2.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		_ArrowImage3.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		_ArrowImage4.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		_ArrowImage5.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		_ArrowImage6.GetComponent<RectTransform>().localScale = new Vector2(1, 0);
		
		float	_Time1  = 1.5f;
		float	_Delay1 = 0.05f;
		// Each += runs before its interval is used, so arrows 5, 2, 4, 1, 3 and 6 start at 1.55,
		// 1.60, 1.65, 1.70, 1.75 and 1.80 s.
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage5.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage2.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage4.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage1.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage3.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		DOTween.Sequence().AppendInterval(_Time1 += _Delay1).Append(_ArrowImage6.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.5f).SetEase(Ease.OutBack));
		
		// _Time1 ends at 1.80, so the pulses start at 3.85, 3.90 … 4.10 s. Each stretches to 1.1
		// and back in 0.5 s and loops forever.
		float	_Time2  = _Time1 + 2.0f;
		float	_Delay2 = 0.05f;
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage5.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage5.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage2.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage2.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage4.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage4.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage1.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage1.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage3.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage3.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		DOTween.Sequence().AppendInterval(_Time2 += _Delay2).Append(_ArrowImage6.GetComponent<RectTransform>().DOScale(new Vector2(1, 1.1f), 0.25f).SetEase(Ease.OutExpo)).Append(_ArrowImage6.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.25f).SetEase(Ease.OutExpo)).SetLoops(-1);
		
		// Nothing waits here; all sequences run on their own after Setup returns.
		yield break;
	}
	
	override public bool IsFinish()
	{
		float   a = 3.3f;
		
		// m_ElapsedTime is inherited and not reset here, so it counts from whatever value it holds
		// when polling starts.
		m_ElapsedTime	+= Time.deltaTime;
		if(m_ElapsedTime <= a)
		{
			return false;
		}
		
		// Runs on every poll after 3.3 s. The touch prompt thus appears before the arrow pulses
		// start at 3.85 s.
		m_TouchImage.gameObject.SetActive(true);
		
		return m_IsPushed;
	}
}
