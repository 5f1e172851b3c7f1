/*
 * Runs one tutorial step that fades two grey overlays in and slides them away, pops in a circle, a
 * text image and a swipe sign, and loops a finger image sliding left and right. Setup must run
 * first: it finds the child objects, starts every tween, and picks two carousel pages by their
 * positions. Each frame, Update takes the finger's horizontal movement, scales it to page width
 * and adds it to both pages so they follow the finger. It also sets every sign text according to
 * the direction of that movement. IsFinish and CanPush gate completion on time elapsed since the
 * step began.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;			// IEnumeratorを使用するため
using System.Collections.Generic;	// Listを使用するため
using UnityEngine.EventSystems;		// EventSystemを使用するため
using DG.Tweening;

internal class TutorialFirstViewerAnimation1 : TutorialAnimation
{
	/// <summary>
	/// Hidden at the end of Setup and shown by IsFinish once the minimum time has passed.
	/// </summary>
	Transform				m_InfoImage;
	Transform				m_FingerImage;
	/// <summary>
	/// Text components gathered in the same order as m_TextObjects; Update overwrites all of them
	/// every frame.
	/// </summary>
	List<Text>				m_Texts    = new List<Text> ();
	List<GameObject>		m_ViewerPages = new List<GameObject> ();
	List<GameObject>		m_TextObjects = new List<GameObject> ();

	/// <summary>
	/// Finger position from the previous frame; Update subtracts it from the current position to
	/// get a per-frame delta.
	/// </summary>
	Vector2					m_PosOld;
	
	/// <summary>
	/// Index of the carousel page found at x 0; if no page matches, it stays 0.
	/// </summary>
	int						m_PageIndex1;
	/// <summary>
	/// Index of the page one page width to the left; if no page matches, it stays 1.
	/// </summary>
	int						m_PageIndex2 = 1;

	//--------------------------------------------------------------------------------
	// 初期化
	//--------------------------------------------------------------------------------
	public override IEnumerator	Setup( Transform _Parent )
	{
		// 親のアタッチ
		m_Parent = _Parent.FindChild ("FirstViewer1");
		m_InfoImage = m_Parent.FindChild ("InfoImage");
		m_FingerImage = m_Parent.FindChild ("FingerImage");
		Transform _Gray1 = m_Parent.FindChild ("Gray1");
		Transform _Gray2 = m_Parent.FindChild ("Gray2");
		Transform _CircleImage = m_Parent.FindChild ("CircleImage");
		Transform _TextImage = m_Parent.FindChild ("TextImage");
		Transform _SwipeSign = m_Parent.FindChild ("SwipeSign");
		
		m_TextObjects.Add(_SwipeSign.FindChild("TextC").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextL").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextR").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextU").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextD").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextLU").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextLD").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextRU").gameObject );
		m_TextObjects.Add(_SwipeSign.FindChild("TextRD").gameObject );

		for (int i = 0; i < m_TextObjects.Count; i++) {
			m_Texts.Add(m_TextObjects [i].GetComponent<Text>());
		}

		m_Parent.gameObject.SetActive (true);

		// Stretches every duration and delay below by 10%, so the 0.9 s fade actually lasts 0.99
		// s.
		var _TimeScale = 1.1f;
		var _Pos1 = _Gray1.GetComponent<RectTransform>().anchoredPosition;
		var _Pos2 = _Gray2.GetComponent<RectTransform>().anchoredPosition;

		// Both grey overlays run in parallel: each fades to alpha 0.7, then slides vertically to a
		// fixed y.
		DOTween.Sequence()
			.Append( _Gray1.GetComponent<Graphic>().DOFade( 0.7f, 0.9f*_TimeScale ) )
			.Append( _Gray1.GetComponent<RectTransform>().DOAnchorPos( new Vector2( _Pos1.x, 2545f ), 0.3f*_TimeScale )
						.SetEase(Ease.OutQuart) );

		DOTween.Sequence()
			.Append( _Gray2.GetComponent<Graphic>().DOFade( 0.7f, 0.9f*_TimeScale ) )
			.Append( _Gray2.GetComponent<RectTransform>().DOAnchorPos( new Vector2( _Pos2.x, -2388f ), 0.3f*_TimeScale )
				.SetEase(Ease.OutQuart) );

		// Starting at scale zero keeps the element invisible until its delayed scale-up.
		_TextImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		DOTween.Sequence()
			.AppendInterval( 1.1f*_TimeScale )
			.Append( _TextImage.DOScale( 0.8f, 0.2f*_TimeScale )
				.SetEase(Ease.OutSine) );

		_CircleImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		DOTween.Sequence()
			.AppendInterval( 1.1f*_TimeScale )
			.Append( _CircleImage.DOScale( 0.79f, 0.3f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.71f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.85f, 0.2f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.75f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
			.AppendCallback(() =>
				{
					DOTween.Sequence()
						.Append( _CircleImage.DOScale( 0.75f, 1.0f*_TimeScale ).SetEase(Ease.OutSine) )
						.Append( _CircleImage.DOScale( 0.71f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
						.Append( _CircleImage.DOScale( 0.85f, 0.2f*_TimeScale ).SetEase(Ease.OutSine) )
						.Append( _CircleImage.DOScale( 0.72f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
						.Append( _CircleImage.DOScale( 0.75f, 0.2f*_TimeScale ).SetEase(Ease.OutSine) )
						.Append( _CircleImage.DOScale( 0.71f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
						.SetLoops(-1);
				} );

		_SwipeSign.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		// A zero-duration tween, so the sign snaps to 0.79 scale after 2.2 s instead of growing.
		DOTween.Sequence()
			.AppendInterval( 2.0f*_TimeScale )
			.Append( _SwipeSign.DOScale( 0.79f, 0.0f ).SetEase(Ease.OutSine) );

		var _Pos3 = m_FingerImage.GetComponent<RectTransform>().anchoredPosition;
		m_FingerImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		// The finger starts at the left end of its travel, -GetFingerPositionX().
		m_FingerImage.GetComponent<RectTransform>().anchoredPosition = new Vector2( -GetFingerPositionX(), _Pos3.y );
		DOTween.Sequence()
			.AppendInterval( 2.0f*_TimeScale )
			.Append( m_FingerImage.DOScale( 0.79f, 0.0f ).SetEase(Ease.OutSine) );

		// 使用指
		DOTween.Sequence()
			.AppendInterval( 2.5f*_TimeScale )
			.Append( m_FingerImage.GetComponent<RectTransform>().DOAnchorPos( new Vector2( GetFingerPositionX(), _Pos3.y ) , 0.7f*_TimeScale )
				.SetEase(Ease.OutQuad) )
			.AppendInterval( 2.0f*_TimeScale )
			.Append( m_FingerImage.GetComponent<RectTransform>().DOAnchorPos( new Vector2( -GetFingerPositionX(), _Pos3.y ) , 0.7f*_TimeScale )
				.SetEase(Ease.OutQuad) )
			.SetLoops(-1);

		m_InfoImage.gameObject.SetActive (false);

		GameObject _activityViewer = GameObject.Find ("Main Camera/Canvas/Top/activity_viewer/MagazineCarousel");

		m_ViewerPages = _activityViewer.GetComponent<Carousel> ().getObjects ();
		// Recorded after the finger is placed, so the first Update delta reflects only tween
		// movement.
		m_PosOld = m_FingerImage.GetComponent<RectTransform>().anchoredPosition;

		// Page width, the same value Update uses to scale finger movement.
		float _Width = Util.isTablet () ? 2592 : 1080;

		for (int i = 0; i < m_ViewerPages.Count; i++) {
			Vector2 _Pos = m_ViewerPages [i].GetComponent<RectTransform> ().anchoredPosition;
			// Exact float comparisons, so a page counts only if it sits precisely at 0 or at
			// -width.
			if( _Pos.x == 0.0f ){
				m_PageIndex1 = i;
			}
			if( _Pos.x == -_Width ){
				m_PageIndex2 = i;
			}
		}

		yield break;
	}
	
	//--------------------------------------------------------------------------------
	// 完了通知
	//--------------------------------------------------------------------------------
	public override bool IsFinish()
	{
		var _MinTime = 2.5f;
		var _WaitTime = 12.0f;
		
		// Time accumulates on each call, so this must be called once per frame for the limits to
		// match real seconds.
		m_ElapsedTime += Time.deltaTime;
		
		// Up to 2.5 s returns false; after 14.5 s it marks the step pushed and finishes; in
		// between it shows the info image and waits for a push.
		if( m_ElapsedTime <= _MinTime ){
			return false;
		}
		
		if( _MinTime + _WaitTime < m_ElapsedTime ){
			SetPushed();
			return true;
		}

		m_InfoImage.gameObject.SetActive (true);
		
		return m_IsPushed;
	}

	//--------------------------------------------------------------------------------
	// 更新
	//--------------------------------------------------------------------------------
	public override void	Update()
	{
		var _PosmNew = m_FingerImage.GetComponent<RectTransform> ().anchoredPosition;
		var _DeltaMove = ( _PosmNew.x - m_PosOld.x );
		m_PosOld = _PosmNew;

		var _Pos1 = m_ViewerPages [m_PageIndex1].GetComponent<RectTransform> ().anchoredPosition;
		var _Pos2 = m_ViewerPages [m_PageIndex2].GetComponent<RectTransform> ().anchoredPosition;

		var _pos = _DeltaMove;
		// One full finger sweep of 2·X maps to one page width; on a phone, 1080 / 700 ≈ 1.54, so a
		// 700-unit sweep moves the pages 1080.
		_pos *= (Util.isTablet () ? 2592 : 1080) / (GetFingerPositionX()* 2); 

		_Pos1.x += _pos;
		_Pos2.x += _pos;

		m_ViewerPages [m_PageIndex1].GetComponent<RectTransform> ().anchoredPosition = _Pos1;
		m_ViewerPages [m_PageIndex2].GetComponent<RectTransform> ().anchoredPosition = _Pos2;

		// A zero delta, as while the finger pauses, counts as the rightward case.
		if (0.0f <= _DeltaMove) {
			for (int i = 0; i < m_Texts.Count; i++) {
				m_Texts [i].text = "右へスワイプで進む";

			}
		} else {
			for (int i = 0; i < m_Texts.Count; i++) {
				m_Texts [i].text = "左へスワイプで戻る";
			}
		}
	}

	//--------------------------------------------------------------------------------
	// 指移動のポジション
	//--------------------------------------------------------------------------------
	float GetFingerPositionX()
	{
		// Half the finger's travel: the finger swings between -X and +X, so the full sweep is 2·X.
		return Util.isTablet () ? 980 : 350;
	}

	//--------------------------------------------------------------------------------
	// 押していい期間かどうか
	//--------------------------------------------------------------------------------
	public override bool CanPush()
	{
		// Pushes are accepted only after 2.7 s, slightly later than the 2.5 s point where IsFinish
		// starts reading m_IsPushed.
		if( m_ElapsedTime <= 2.7f ){ return false; }
		return true;
	}
}
