/*
 * Plays the first campaign tutorial step. Setup activates the FirstCampaign object and dims the
 * screen. It starts DOTween sequences that pop in the circle, text and info images after a 0.5 s
 * delay, then leaves the circle pulsing in an endless loop. IsFinish shows the touch image from
 * 1.3 s and forces completion after 6.3 s.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

//------------------------------------------------------------------------------
//	メインポイントアニメーション.
//------------------------------------------------------------------------------
class TutorialFirstCampaignAnimation : TutorialAnimation 
{
	private Transform	m_TouchImage	= null;

	//--------------------------------------------------------------------------
	public override IEnumerator Setup( Transform _Parent ) 
	{
		// このアニメーションの親オブジェクトを探知
		m_Parent        = _Parent.FindChild( "FirstCampaign" );
		m_TouchImage	= m_Parent.FindChild( "TouchImage" );

		Transform		_Gray			= m_Parent.FindChild( "Gray" );
		Transform		_CircleImage	= m_Parent.FindChild( "CircleImage" );
		Transform		_TextImage		= m_Parent.FindChild( "TextImage" );
		Transform		_InfoImage		= m_Parent.FindChild( "InfoImage" );

		m_Parent.gameObject.SetActive( true );

		_TextImage.gameObject.SetActive( true );

		// 速度の遅さ.
		float			_TimeScale		= 1.1f;
        // Shared start delay; every later start time is measured from it.
        float i = 0.5f;
		// Fades the overlay to 0.7 alpha over 0.5 × 1.1 = 0.55 s.
		DOTween.Sequence()
			.Append( _Gray.GetComponent<Graphic>().DOFade( 0.7f, 0.5f * _TimeScale ) );

		_CircleImage.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		// Intro bounce from zero scale: 1.2, 0.94, 1.1, 0.96, lasting 0.7 × 1.1 = 0.77 s and
		// ending at 1.27 s.
		DOTween.Sequence()
			.AppendInterval( i )
			.Append( _CircleImage.DOScale( 1.20f, 0.30f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage.DOScale( 0.94f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage.DOScale( 1.10f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage.DOScale( 0.96f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) );
		// Starts at 0.5 + 0.7 × 1.1 = 1.27 s, right where the intro ends. It begins and ends at
		// 0.96, so SetLoops(-1) repeats the 1.2, 0.9, 1.0 pulse without end and with no jump in
		// scale.
		DOTween.Sequence()
            .AppendInterval( i + ( 0.4f + 0.3f ) * _TimeScale )
            .Append( _CircleImage.DOScale( 0.96f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
            .Append( _CircleImage.DOScale( 1.20f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) )
            .Append( _CircleImage.DOScale( 0.90f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
            .Append( _CircleImage.DOScale( 1.00f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) )
            .Append( _CircleImage.DOScale( 0.96f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
            .SetLoops(-1);

		_TextImage.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		// The text appears at once at 0.5 + 0.44 = 0.94 s, while the circle is mid-bounce.
		DOTween.Sequence()
            .AppendInterval( i + 0.4f * _TimeScale )
            .Append( _TextImage.GetComponent<RectTransform>()          .DOScale( new Vector2( 1.0f, 1.0f ), 0.0f ).SetEase( Ease.OutBack ) );

		_InfoImage.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		// The info image appears at 1.27 s, as the looping pulse starts.
		DOTween.Sequence()
            .AppendInterval( i + ( 0.4f + 0.3f ) * _TimeScale )
			.Append( _InfoImage.GetComponent<RectTransform>()          .DOScale( new Vector2( 1.0f, 1.0f ), 0.0f ).SetEase( Ease.OutBack ) );

		yield break;
	}

	//--------------------------------------------------------------------------
	public override bool IsFinish() 
	{
		// 1.3 s falls just after the info image appears at 1.27 s.
		float a = 1.3f;
		float b = 5.0f;

		m_ElapsedTime = m_ElapsedTime + Time.deltaTime;
		if ( m_ElapsedTime <= a ) {
			return false;

		} else if ( a+b < m_ElapsedTime ) {
			// 一定時間後に次へ。
			SetPushed();
			// Past 6.3 s the step ends even without a tap, after calling SetPushed.
			return true;
		}

		// タッチイメージの表示を見せる.
		m_TouchImage.gameObject.SetActive( true );
		// In between, completion follows m_IsPushed, which this method leaves unchanged.
		return m_IsPushed;
	}
}
