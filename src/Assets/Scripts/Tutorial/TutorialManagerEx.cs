/*
 * Runs a tutorial as an ordered list of step animations that are driven from the MonoBehaviour's
 * Update. Show builds a TutotialSequence for the requested type and starts the first step's Setup
 * coroutine. Each frame the current step is updated until IsFinish, then it is disposed and the
 * next step is set up. A static IsExec flag marks a running tutorial for other code, and the back
 * key is handed to external control while it is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base step: Setup does nothing, and IsFinish never returns true, so a step must override IsFinish
/// or the sequence stays on it.
/// </summary>
internal class TutorialAnimation
{
	public float			m_ElapsedTime;
	public Transform		m_Parent;

	public bool				m_IsPushed = false;

	public virtual IEnumerator Setup( Transform _Parent ) { yield break; }

	public virtual void	Update() { }

	public virtual bool	IsFinish() { return false; }

	/// <summary>
	/// Disposing a step only hides its parent object and does not destroy it.
	/// </summary>
	public virtual void	Dispose() { m_Parent.gameObject.SetActive( false ); }

	public virtual bool	CanPush() { return true; }

	public virtual void	SetPushed() { m_IsPushed = true; }
}

internal class TutotialSequence
{
	/// <summary>
	/// Static, so it reflects the most recently constructed sequence; it is cleared on completion,
	/// in Hide and in OnDisable.
	/// </summary>
	public static bool IsExec = false;

	public			TutorialManagerEx			m_Manager;

	public			int							m_Index = 0;
	public			Transform					m_Parent;
	public			List<TutorialAnimation>		m_Animations = new List<TutorialAnimation>();
	public TutotialSequence()
    {
		IsExec = true;
		LinkManager.instance.SetEnableExternalControlBackKey(true);
	}

	public bool	Update()
	{
		if ( m_Animations.Count <= m_Index ) return false;

		// For FIRST_LOUNGE (two steps): step 0 finishes, index becomes 1 and step 1 is set up;
		// when that finishes, index 2 equals Count and the tutorial is torn down.
		if ( m_Animations[m_Index].IsFinish() ) 
		{
			m_Animations[m_Index].Dispose();
			m_Index ++;

			if ( m_Index < m_Animations.Count )
			{
				m_Manager.StartCoroutine( m_Animations[m_Index].Setup( m_Parent ) );
			}
			else
			{
				IsExec = false;
				LinkManager.instance.SetEnableExternalControlBackKey(false);
				// m_Parent is the manager's own transform, so this destroys the tutorial object.
				// That triggers OnDisable, which clears m_Sequence and stops further updates.
				GameObject.Destroy( m_Parent.gameObject );
			}
		}
		else if ( m_Index < m_Animations.Count ) 
		{
			m_Animations[m_Index].Update();
		}

		return false;
	}

	public void	Dispose()
	{
		// Disposes every step, including ones never set up.
		for ( int i = 0; i < m_Animations.Count; i ++ )	m_Animations[i].Dispose();
	}

	public void	SetPushed()
	{
		// Forwards a press only to the current step, and only if it accepts one.
		if ( m_Animations[m_Index].CanPush() ) m_Animations[m_Index].SetPushed();
	}
}

public class TutorialManagerEx : MonoBehaviour
{
	public enum TutorialType
	{
		FIRST_LOUNGE,
		FIRST_CAMPAIGN,
		FIRST_EPISODE,
		FREE_POINT_GET,
		FIRST_VIEWER,
	};

	private static TutotialSequence		m_Sequence;

	//----------------------------------------------------
	// インスタンス生成(static)
	//----------------------------------------------------
	private static TutorialManagerEx m_Instance = null;
	public static TutorialManagerEx Instance
	{
		get
		{
			if( m_Instance == null )
			{
				GameObject system = GameObject.Find( "/System" );
				if( system != null )
				{
					m_Instance = system.GetComponent< TutorialManagerEx >();
				}
			}
			return m_Instance;
		}
	}

	public static bool	IsExec() { return TutotialSequence.IsExec; }

	void		Awake()
	{
		// Overwrites the cached instance, so the most recently awakened component, such as a newly
		// created tutorial prefab, becomes Instance.
		m_Instance = this;
	}

	//シーンが切り替わったら
	void OnDisable()
	{
		// Releases the global flag and back-key control if the object goes away mid-sequence.
		if ( m_Sequence != null )
		{
			TutotialSequence.IsExec = false;
			LinkManager.instance.SetEnableExternalControlBackKey(false);
		}
		m_Sequence = null;
	}

	//----------------------------------------------------
	// override methods
	//----------------------------------------------------
	void		Update()
	{
		if ( m_Sequence == null ) return;

		//! チュートリアルサイクル実行
		m_Sequence.Update();
	}

	public void	Show( TutorialType _Type )
	{
		// Only one sequence runs at a time; any current one is disposed first.
		Hide();

		m_Sequence = new TutotialSequence();

		switch ( _Type )
		{
		case TutorialType.FIRST_LOUNGE:
			m_Sequence.m_Animations.Add( new TutorialFirstLoungeAnimation1() );
			m_Sequence.m_Animations.Add( new TutorialFirstLoungeAnimation2() );
			break;

		case TutorialType.FIRST_CAMPAIGN:
			m_Sequence.m_Animations.Add( new TutorialFirstCampaignAnimation() );
			break;

		case TutorialType.FIRST_EPISODE:
			m_Sequence.m_Animations.Add( new TutorialFirstEpisodeAnimation() );
			break;

		case TutorialType.FREE_POINT_GET:
			m_Sequence.m_Animations.Add( new TutorialFreePointGetAnimation() );
			break;

		case TutorialType.FIRST_VIEWER:
			m_Sequence.m_Animations.Add( new TutorialFirstViewerAnimation1() );
			m_Sequence.m_Animations.Add( new TutorialFirstViewerAnimation2() );
			break;
		}

		m_Sequence.m_Manager = this;
		m_Sequence.m_Parent = transform;

		// Each type adds at least one step, so index 0 exists. Later steps are set up by
		// TutotialSequence.Update.
		StartCoroutine( m_Sequence.m_Animations[0].Setup( transform ) );
	}

	public void	Hide()
	{
		if ( m_Sequence == null ) return;

		m_Sequence.Dispose();
		m_Sequence = null;
		TutotialSequence.IsExec = false;
		LinkManager.instance.SetEnableExternalControlBackKey(false);
	}

	public void	PushButton( int Id )
	{
		// The Id is ignored; the press always goes to the current step.
		m_Sequence.SetPushed();
	}
}
