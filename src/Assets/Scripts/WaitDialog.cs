/*
 * Yield instruction that waits while the Settings object's dialog is active, or not at all when
 * constructed with passthrough true.
 */
using UnityEngine;

public class WaitForDialog : CustomYieldInstruction
{
	private bool  m_Passthru;

	public WaitForDialog(bool _Passthru )
	{
		m_Passthru = _Passthru;
	}

	public override bool keepWaiting
	{
		get
		{
            if( m_Passthru )
                return false;
            else
                return (GameObject.Find("Settings").GetComponent<Settings>().m_Dialog.activeSelf);
		}
	}
}
