using UnityEngine;
using UnityEngine.UI;
using System.Collections;			// IEnumeratorを使用するため
using DG.Tweening;

internal class TutorialFirstViewerAnimation2 : TutorialAnimation
{
	Transform				m_InfoImage;
	Transform				m_ViewerMenu;

	//--------------------------------------------------------------------------------
	// 初期化
	//--------------------------------------------------------------------------------
	public override IEnumerator	Setup( Transform _Parent )
	{
		// 親のアタッチ
		m_Parent = _Parent.FindChild ("FirstViewer2");
		m_InfoImage = m_Parent.FindChild ("InfoImage");
		Transform _FingerImage = m_Parent.FindChild ("FingerImage");
		Transform _Gray = m_Parent.FindChild ("Gray");
		Transform _CircleImage = m_Parent.FindChild ("CircleImage");
		Transform _TextImage = m_Parent.FindChild ("TextImage");

		m_Parent.gameObject.SetActive (true);

		var _TimeScale = 1.1f;

		// 画面をタップするとメニューが出る
		m_ViewerMenu = GameObject.Find ("Main Camera/Canvas/Top/activity_viewer").transform.FindChild ("Menu");
		m_ViewerMenu.gameObject.SetActive (false);

		_Gray.GetComponent<Graphic>().color = new Color32( 0, 0, 0, 0 );
		DOTween.Sequence()
			.Append( _Gray.GetComponent<Graphic>().DOFade( 0.7f, 0.9f*_TimeScale ) );

		_TextImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		DOTween.Sequence()
			.AppendInterval( 1.1f*_TimeScale )
			.Append( _TextImage.DOScale( 0.8f, 0.2f*_TimeScale )
				.SetEase(Ease.OutSine) );

		// 使用指
		_FingerImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		DOTween.Sequence()
			.AppendInterval( 1.5f*_TimeScale )
			.Append( _FingerImage.DOScale( 0.79f, 0.0f ).SetEase(Ease.OutSine) )
			.Append( _FingerImage.DOScale( 0.71f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _FingerImage.DOScale( 0.79f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) );

		_CircleImage.GetComponent<RectTransform>().localScale = new Vector3( 0.0f, 0.0f, 1.0f );
		DOTween.Sequence()
			.AppendInterval( 1.7f*_TimeScale )
			.Append( _CircleImage.DOScale( 0.79f, 0.3f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.71f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.85f, 0.2f*_TimeScale ).SetEase(Ease.OutSine) )
			.Append( _CircleImage.DOScale( 0.75f, 0.1f*_TimeScale ).SetEase(Ease.OutSine) )
			.AppendCallback(() =>
				{
					m_ViewerMenu.gameObject.SetActive (true);
				} );

		m_InfoImage.gameObject.SetActive (false);

		yield break;
	}

	//--------------------------------------------------------------------------------
	// 完了通知
	//--------------------------------------------------------------------------------
	public override bool IsFinish()
	{
		var _MinTime = 2.5f;
		var _WaitTime = 12.0f;

		m_ElapsedTime += Time.deltaTime;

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
	// 押していい期間かどうか
	//--------------------------------------------------------------------------------
	public override bool CanPush()
	{
		if( m_ElapsedTime <= 2.7f ){ return false; }
		return true;
	}
}
