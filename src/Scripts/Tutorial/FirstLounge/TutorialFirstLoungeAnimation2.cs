/*
 * Plays the lounge tutorial step that points at one spot on screen. Setup looks up the images
 * under the FirstLounge child and sets their start scale, position or color. It then starts
 * several DOTween sequences and ends at once, so the sequences run on their own clocks. Each call
 * to IsFinish adds Time.deltaTime to the elapsed counter, so it counts real time only when it is
 * called once per frame. It shows the touch image from 2.3 s, when the info image pops in, and
 * forces completion after 5.3 s.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

//------------------------------------------------------------------------------
//	メインポイントアニメーション.
//------------------------------------------------------------------------------
class TutorialFirstLoungeAnimation2 : TutorialAnimation
{

	/// <summary>
	/// Found in Setup and activated by IsFinish only once the elapsed time passes 2.3 s.
	/// </summary>
	private Transform	m_TouchImage	= null;

	//--------------------------------------------------------------------------
	public override IEnumerator Setup( Transform _Parent ) 
	{
		// このアニメーションの親オブジェクトを探知
		m_Parent        = _Parent.FindChild( "FirstLounge" );
		m_TouchImage	= m_Parent.FindChild( "TouchImage" );

		Transform		_Gray			= m_Parent.FindChild( "Gray" );
		// Tablets use a separate spot image object; the other variant is left as the scene has it.
		Transform		_SpotImage2		= m_Parent.FindChild( Util.isTablet() ? "SpotImage2_tablet" : "SpotImage2" );
		Transform		_ArrowImage2	= m_Parent.FindChild( "ArrowImage2" );
		Transform		_CircleImage	= m_Parent.FindChild( "CircleImage" );
		Transform		_TextImage2		= m_Parent.FindChild( "TextImage2" );
		Transform		_InfoImage		= m_Parent.FindChild( "InfoImage" );

		_SpotImage2.gameObject.SetActive( true );
		_ArrowImage2.gameObject.SetActive( true );
		_TextImage2.gameObject.SetActive( true );

		// 速度の遅さ.
		float			_TimeScale		= 1.1f;

		// 座標.
		float			_ArrowDeltaX	= 125.12f;
		float			_ArrowDeltaY	= 223.00f;

		// 開始時点でこれらを表示しないようにする
		_SpotImage2.GetComponent<Graphic>().color = new Color32(0,0,0,0);

		// A zero-length fade, so the dim overlay jumps to 0.7 alpha right away.
		DOTween.Sequence()
			.Append( _Gray.GetComponent<Graphic>().DOFade( 0.7f, 0.0f * _TimeScale ) );

		// At 2.1 s the overlay vanishes and the spot image becomes opaque in the same instant,
		// because both fades have zero duration.
		DOTween.Sequence()
			.AppendInterval( 2.1f * 1.0f )
			.Append( _Gray.GetComponent<Graphic>().DOFade( 0, 0 ) )
			.Append( _SpotImage2.GetComponent<Graphic>().DOFade( 1.0f, 0 ) );
		_CircleImage.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		// Pop-in bounce from zero scale: 1.2, 0.94, 1.1, 0.96, 1.0, 0.98, 1.0, with steps of 0.1
		// to 0.3 s each stretched by 1.1, so 1.32 s in all.
		DOTween.Sequence()
			.Append( _CircleImage          .DOScale( 1.20f, 0.30f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 0.94f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 1.10f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 0.96f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 1.00f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 0.98f, 0.10f * _TimeScale ).SetEase( Ease.OutSine ) )
			.Append( _CircleImage          .DOScale( 1.00f, 0.20f * _TimeScale ).SetEase( Ease.OutSine ) );
		_TextImage2.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		DOTween.Sequence()
			.Append( _TextImage2.GetComponent<RectTransform>()          .DOScale( new Vector2( 1.0f, 1.0f ), 0.30f * _TimeScale ).SetEase( Ease.OutBack ) );

		// 矢印.
		Vector2			_Pos			= _ArrowImage2.GetComponent<RectTransform>().anchoredPosition;
		_ArrowImage2.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );

		// Starts the arrow two deltas back, at (x − 250.24, y − 446), and keeps it invisible at
		// zero scale until its sequence begins.
		_ArrowImage2.GetComponent<RectTransform>().anchoredPosition = new Vector2( _Pos.x - ( _ArrowDeltaX * 2.0f ), _Pos.y - ( _ArrowDeltaY * 2.0f ) );

		// After 1.5 s the arrow appears at 0.8 scale, overshoots 10% of a delta past its original
		// anchor in 0.44 s, then settles back onto it in 0.11 s.
		DOTween.Sequence()
			.AppendInterval( 1.5f * 1.0f )
			.Append( _ArrowImage2          .DOScale( new Vector2( 0.8f, 0.8f ), 0 ).SetEase( Ease.OutBack ) )
			.Append( _ArrowImage2.GetComponent<RectTransform>().DOAnchorPos( new Vector2( _Pos.x + _ArrowDeltaX * 0.1f, _Pos.y + _ArrowDeltaY * 0.1f ), 0.40f * _TimeScale ).SetEase( Ease.InQuad ) )
			.Append( _ArrowImage2.GetComponent<RectTransform>().DOAnchorPos( new Vector2( _Pos.x + _ArrowDeltaX * 0.0f, _Pos.y + _ArrowDeltaY * 0.0f ), 0.10f * _TimeScale ).SetEase( Ease.OutQuad ) );

		_InfoImage.GetComponent<RectTransform>().localScale = new Vector2( 0.0f, 0.0f );
		// The info image pops in at 2.3 s, the same moment IsFinish starts showing the touch
		// image.
		DOTween.Sequence()
			.AppendInterval( 2.3f )
			.Append( _InfoImage.GetComponent<RectTransform>()          .DOScale( new Vector2( 1.0f, 1.0f ), 0.0f ).SetEase( Ease.OutBack ) );

		// Ends the coroutine in its first step; the tweens keep running by themselves.
		yield break;
	}

	//--------------------------------------------------------------------------
	public override bool IsFinish() 
	{
		float a = 2.3f;
		float b = 3.0f;

		m_ElapsedTime = m_ElapsedTime + Time.deltaTime;
		// Until 2.3 s the step cannot finish and the touch image is left alone.
		if ( m_ElapsedTime <= a )
        {
			return false;
		}
        else if ( a+b < m_ElapsedTime )
        {
			// After a + b = 5.3 s the step finishes without any input.
			SetPushed();
			return true;
		}

		// タッチイメージの表示を見せる.
		m_TouchImage.gameObject.SetActive( true );
		// Between 2.3 and 5.3 s the result follows m_IsPushed, which this method does not change.
		return m_IsPushed;
	}
}
