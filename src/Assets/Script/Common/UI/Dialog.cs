/*
 * Closes the dialog on OK, Cancel or Escape, first passing the optional callback true for OK and
 * false otherwise, then deactivating the object.
 */
using UnityEngine;

public class Dialog : MonoBehaviour
{
	public delegate void PushButtonCallback( bool _OkButton );
	public PushButtonCallback m_PushButtonCallback;

	public void PushCancel()
	{
		if( m_PushButtonCallback != null )
		{
			m_PushButtonCallback( false );
		}
		gameObject.SetActive( false );
	}
	
	public void PushOk()
	{
		if( m_PushButtonCallback != null )
		{
			m_PushButtonCallback( true );
		}
		gameObject.SetActive( false );
	}

	void Update()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			PushCancel ();
		}
	}
}
