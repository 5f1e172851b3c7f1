/*
 * Shows the free-point reward step of the tutorial under the "FreePointGet" child, or skips it
 * when there are no points. Setup reads TutorialManager.instance.GainPoint. When that value is
 * zero or less, Setup flags an error and pushes at once. Otherwise it resets the child images,
 * starts parallel DOTween sequences (overlay, circle, box, text and confetti at 1.2 s, arrow at
 * 1.5 s, spot image at 1.9 s), writes the point count and sends a screen view. IsFinish is polled
 * each frame. SetPushed clears the points and, unless the episode store scene is current, moves on
 * to the top animation.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

class TutorialFreePointGetAnimation : TutorialAnimation
{
	Transform m_TouchImage;
	bool m_HasError;

	/// <summary>
	/// アニメーションの初期セットアップ
	/// </summary>
	public override IEnumerator Setup(Transform _Parent)
	{
		m_Parent = _Parent.FindChild("FreePointGet");
		int _Point = TutorialManager.instance.GainPoint;
		// Zero or negative points skip all animation. m_TouchImage is not assigned on this path,
		// which is why IsFinish checks m_HasError before anything else. The SetPushed called here
		// is this class's override, so it also clears the points and runs the scene check.
		if (_Point <= 0)
		{
			m_HasError = true;
			SetPushed();
			yield break;
		}

		m_TouchImage = m_Parent.FindChild("TouchImage");
		Transform _Gray = m_Parent.FindChild("Gray");
		Transform _SpotImage = m_Parent.FindChild("SpotImage");
		Transform _ArrowImage = m_Parent.FindChild("ArrowImage");
		Transform _CircleImage = m_Parent.FindChild("CircleImage");
		Transform _TextImage = m_Parent.FindChild("TextImage");
		Transform _EffectImage = m_Parent.FindChild("EffectImage");
		Transform _BoxImage = m_Parent.FindChild("BoxImage");
		float _TimeScale = 1.1f;
		float _ArrowDeltaX = 125.12f;   // 矢印が移動する距離
		float _ArrowDeltaY = 223.0f;    // 矢印が移動する距離
		m_Parent.gameObject.SetActive(true);
		_Gray.GetComponent<Graphic>().color = new Color32(0, 0, 0, 0);
		_SpotImage.GetComponent<Graphic>().color = new Color32(0, 0, 0, 0);
		DOTween.Sequence()
			.Append(_Gray.GetComponent<Graphic>().DOFade(0.70f, 0.5f * _TimeScale))
			;
		// The spot image replaces the overlay at 1.9 s, before the 2 s touch window in IsFinish
		// opens.
		DOTween.Sequence()
			.AppendInterval(1.9f)
			.Append(_Gray.GetComponent<Graphic>().DOFade(0, 0))
			.Append(_SpotImage.GetComponent<Graphic>().DOFade(1, 0))
			;
		_CircleImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		DOTween.Sequence()
			.Append(_CircleImage.DOScale(1.20f, 0.3f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.94f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.10f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.96f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.00f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(0.98f, 0.1f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_CircleImage.DOScale(1.00f, 0.2f * _TimeScale).SetEase(Ease.OutSine))
			;
		// The box starts at (-540, 12), falls to y −736 in 0.44 s, rises to −400 in 0.44 s and
		// drops to −750 in 0.22 s. The scale sequence below runs alongside it. The box is thin
		// (0.1 × 1) while falling and flattened (1.7 × 0.1) right after the first landing. It then
		// settles through 0.9 × 1 and 1 × 0.5 to 1 × 1 by 1.32 s.
		_BoxImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(-540f, 12f);
		DOTween.Sequence()
			.Append(_BoxImage.GetComponent<RectTransform>().DOAnchorPosY(-736f, 0.4f * _TimeScale).SetEase(Ease.InSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOAnchorPosY(-400f, 0.4f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOAnchorPosY(-750f, 0.2f * _TimeScale).SetEase(Ease.InSine))
			;
		_BoxImage.GetComponent<RectTransform>().localScale = new Vector2(0.5f, 1f);
		DOTween.Sequence()
			.Append(_BoxImage.GetComponent<RectTransform>().DOScale(new Vector2(0.1f, 1f), 0.4f * _TimeScale).SetEase(Ease.InSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOScale(new Vector2(1.7f, 0.1f), 0.2f * _TimeScale).SetEase(Ease.OutSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOScale(new Vector2(0.9f, 1.0f), 0.2f * _TimeScale).SetEase(Ease.InSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOScale(new Vector2(1.0f, 0.5f), 0.2f * _TimeScale).SetEase(Ease.InSine))
			.Append(_BoxImage.GetComponent<RectTransform>().DOScale(new Vector2(1.0f, 1.0f), 0.2f * _TimeScale).SetEase(Ease.InSine))
			;
		_TextImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		DOTween.Sequence()
			.AppendInterval(1.2f)
			.Append(_TextImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.3f * _TimeScale).SetEase(Ease.OutBack))
			;

		// On tablets the confetti sprite is swapped, and the effect is re-anchored to the parent's
		// center at 1080 × 2.4 by 1920 × 2.4, that is 2592 × 4608.
		if (Util.isTablet())
		{
			_EffectImage.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/tutorial_confetti_tablet");
			RectTransform _Rect = _EffectImage.GetComponent<RectTransform>();
			_Rect.anchoredPosition = Vector2.zero;
			_Rect.pivot = new Vector2(0.5f, 0.5f);
			_Rect.anchorMax = new Vector2(0.5f, 0.5f);
			_Rect.anchorMin = new Vector2(0.5f, 0.5f);
			_Rect.sizeDelta = new Vector2(1080f * 2.4f, 1920f * 2.4f);
		}

		_EffectImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		DOTween.Sequence()
			.AppendInterval(1.2f)
			.Append(_EffectImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0.3f * _TimeScale).SetEase(Ease.OutBack))
			;

		Vector2 _Pos = _ArrowImage.GetComponent<RectTransform>().anchoredPosition;
		_ArrowImage.GetComponent<RectTransform>().localScale = new Vector2(0, 0);
		// The X delta is positive here, so the arrow starts at x − 250.24 and y − 446 and shows at
		// full scale at 1.5 s. In 0.44 s it overshoots to 0.6 of the delta (x + 75.072, y +
		// 133.8). In a further 0.11 s it settles at 0.2 of the delta (x + 25.024, y + 44.6) rather
		// than at its laid-out position.
		_ArrowImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(_Pos.x - _ArrowDeltaX * 2, _Pos.y - _ArrowDeltaY * 2);
		DOTween.Sequence()
			.AppendInterval(1.5f)
			.Append(_ArrowImage.GetComponent<RectTransform>().DOScale(new Vector2(1, 1), 0).SetEase(Ease.OutBack))
			.Append(_ArrowImage.GetComponent<RectTransform>().DOAnchorPos(new Vector2(_Pos.x + _ArrowDeltaX * 0.6f, _Pos.y + _ArrowDeltaY * 0.6f), 0.4f * _TimeScale).SetEase(Ease.InQuad))
			.Append(_ArrowImage.GetComponent<RectTransform>().DOAnchorPos(new Vector2(_Pos.x + _ArrowDeltaX * 0.2f, _Pos.y + _ArrowDeltaY * 0.2f), 0.1f * _TimeScale).SetEase(Ease.OutQuad))
			;

		// The touch image stays hidden until IsFinish passes its 2 s no-touch window and shows it.
		m_TouchImage.gameObject.SetActive(false);
		_TextImage.FindChild("PointText").GetComponent<Text>().text = _Point.ToString();

		// Only the success path reports this screen view, because the error path returns before
		// reaching it.
		CALLEVEL.GAManager.instance.sendScreenView("017_tutorial_ptpresent");
	}

	/// <summary>
	/// アニメーションの終了判定
	/// </summary>
	public override bool IsFinish()
	{
		// The error path finishes on the first poll without advancing the elapsed time, since
		// SetPushed already ran in Setup.
		if (m_HasError)
		{
			return true;
		}

		float _NoTouchTime = 2;
		float _AutomaticTime = 3;
		// Counting starts at the first poll: no touch is accepted up to 2 s, the touch image and
		// pushed flag apply up to 5 s, and after that the step is pushed automatically.
		m_ElapsedTime += Time.deltaTime;

		if (m_ElapsedTime <= _NoTouchTime)
		{
			return false;
		}

		if (_NoTouchTime + _AutomaticTime < m_ElapsedTime)
		{
			// The timeout goes through this class's SetPushed, so the points are cleared and the
			// scene check runs exactly as it does on a touch.
			SetPushed();
			return true;
		}

		m_TouchImage.gameObject.SetActive(true);
		return m_IsPushed;
	}

	/// <summary>
	/// タッチ検知
	/// </summary>
	public override void SetPushed()
	{
		m_IsPushed = true;
		// With the points cleared, a later Setup would take the error path unless GainPoint is set
		// again.
		TutorialManager.instance.GainPoint = 0;

		if (LinkManager.instance.getNowScene() != LinkManager.Scene.STORE_EPISODE)
		{
			// エピソードのストアが開いていないなら最後の表示へ
			TutorialManager.instance.showTopAnimation();
		}
	}
}
