/*
 * Plays a timed tutorial highlight under the "FirstLounge" child and then waits for a touch or a
 * timeout. Setup looks up the child images and resets their alpha, scale and position. It then
 * starts several DOTween sequences that all count from the same moment: the overlay fades in, the
 * circle bounces, the text pops, the arrow slides in at 1.5 s, the spot image replaces the overlay
 * at 2.1 s and the info image appears at 2.3 s. IsFinish is polled each frame, and it needs Setup
 * to have run first for the touch image.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ラウンジ
/// </summary>
class TutorialFirstLoungeAnimation1 : TutorialAnimation
{
	Transform m_TouchImage;
	Transform m_SpotImage1;
	Transform m_ArrowImage1;
	Transform m_TextImage1;

	/// <summary>
	/// アニメーションの初期セットアップ
	/// </summary>
	public override IEnumerator Setup(Transform _Parent)
	{
		m_Parent = _Parent.FindChild("FirstLounge");

		m_TouchImage = m_Parent.FindChild("TouchImage");
		// The tablet variant of the spot image is chosen here, and every later step uses whichever
		// one was found.
		m_SpotImage1 = m_Parent.FindChild(Util.isTablet() ? "SpotImage1_tablet" : "SpotImage1");
		m_ArrowImage1 = m_Parent.FindChild("ArrowImage1");
		m_TextImage1 = m_Parent.FindChild("TextImage1");
		// The spot image is made active now, but its alpha is zeroed below, so it stays invisible
		// until the 2.1 s sequence sets it to 1.
		m_SpotImage1.gameObject.SetActive(true);

		Transform _Gray = m_Parent.FindChild("Gray");
		Transform _CircleImage = m_Parent.FindChild("CircleImage");
		Transform _InfoImage = m_Parent.FindChild("InfoImage");

		float _TimeScale = 1.1f;
		float _ArrowDeltaX = -125.12f;   // 矢印が移動する距離
		float _ArrowDeltaY = 223.0f;    // 矢印が移動する距離
		m_Parent.gameObject.SetActive(true);
		_Gray.GetComponent<Graphic>().color = new Color32(0, 0, 0, 0);
		m_SpotImage1.GetComponent<Graphic>().color = new Color32(0, 0, 0, 0);
		DOTween.Sequence()
			.Append(_Gray.GetComponent<Graphic>().DOFade(0.70f, 0.5f * _TimeScale))
			;
		// At 2.1 s the overlay snaps back to transparent and the spot image snaps to full alpha,
		// both with zero duration.
		DOTween.Sequence()
			.AppendInterval(2.1f)
			.Append(_Gray.GetComponent<Graphic>().DOFade(0, 0))
			.Append(m_SpotImage1.GetComponent<Graphic>().DOFade(1, 0))
			;
		_CircleImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// The scale overshoots and settles through 1.20, 0.94, 1.10, 0.96, 1.00, 0.98 and 1.00,
		// over (0.3+0.1+0.2+0.1+0.2+0.1+0.2) × 1.1 = 1.32 s.
		DOTween.Sequence()
			.Append(_CircleImage.DOScale(1.20f, 0.3f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.94f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.10f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.96f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.00f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.98f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.00f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			;

		m_TextImage1.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		DOTween.Sequence()
			.Append(m_TextImage1.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.3f * _TimeScale).SetEase(Ease.OutBack))
			;

		Vector2 _Pos = m_ArrowImage1.GetComponent<RectTransform>().anchoredPosition;
		m_ArrowImage1.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// The arrow starts twice its delta back from its laid-out position, at x + 250.24 and y −
		// 446. It stays at scale 0 until 1.5 s and then jumps to 0.8. It runs for 0.44 s to a
		// tenth of the delta past home (x − 12.512, y + 22.3), then takes 0.11 s to return home,
		// arriving at 2.05 s.
		m_ArrowImage1.GetComponent<RectTransform>().anchoredPosition = new Vector2(_Pos.x - _ArrowDeltaX * 2, _Pos.y - _ArrowDeltaY * 2);
		DOTween.Sequence()
			.AppendInterval(1.5f)
			.Append(m_ArrowImage1.GetComponent<RectTransform>().DOScale(new Vector2(0.8f, 0.8f), 0).SetEase(Ease.OutBack))
			.Append(m_ArrowImage1.GetComponent<RectTransform>().DOAnchorPos(new Vector2(_Pos.x + _ArrowDeltaX * 0.1f, _Pos.y + _ArrowDeltaY * 0.1f), 0.4f * _TimeScale).SetEase(Ease.InQuad))
			.Append(m_ArrowImage1.GetComponent<RectTransform>().DOAnchorPos(new Vector2(_Pos.x + _ArrowDeltaX * 0.0f, _Pos.y + _ArrowDeltaY * 0.0f), 0.1f * _TimeScale).SetEase(Ease.OutQuad))
			;

		_InfoImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// The info image appears at 2.3 s, the same moment IsFinish starts accepting a touch.
		DOTween.Sequence()
			.AppendInterval(2.3f)
			.Append(_InfoImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0).SetEase(Ease.OutBack))
			;
		yield break;
	}

	/// <summary>
	/// アニメーションの終了判定
	/// </summary>
	public override bool IsFinish()
	{
		float _NoTouchTime = 2.3f;
		float _AutomaticTime = 3;
		// Time only advances while IsFinish is polled, so the windows below count from the first
		// poll and not from Setup. Up to 2.3 s it returns false. From there to 5.3 s it shows the
		// touch image and returns the pushed flag. After 5.3 s it marks the step pushed and
		// returns true.
		m_ElapsedTime += Time.deltaTime;

		if (m_ElapsedTime <= _NoTouchTime)
		{
			return false;
		}

		if (_NoTouchTime + _AutomaticTime < m_ElapsedTime)
		{
			SetPushed();
			return true;
		}

		m_TouchImage.gameObject.SetActive(true);
		return m_IsPushed;
	}

	/// <summary>
	/// 表示を消す
	/// </summary>
	public override void Dispose()
	{
		// Only these three images are hidden; the parent, overlay, circle, info and touch images
		// keep their state.
		m_SpotImage1.gameObject.SetActive(false);
		m_ArrowImage1.gameObject.SetActive(false);
		m_TextImage1.gameObject.SetActive(false);
	}
}
