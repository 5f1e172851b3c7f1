/*
 * Yield instruction that waits until the web view reports its page finished or the timeout, 20
 * seconds by default, runs out.
 */
using UnityEngine;

public class WaitForWebViewLoad : CustomYieldInstruction
{
	private WebViewObject m_WebViewObject;
	public float m_TimeoutSeconds;

	public WaitForWebViewLoad(WebViewObject _WebViewObject, float _TimeoutSeconds = 20)
	{
		m_WebViewObject = _WebViewObject;
		m_TimeoutSeconds = _TimeoutSeconds;
	}

	public override bool keepWaiting
	{
		get
		{
            // Each check subtracts that frame's deltaTime, so the timeout counts down only while
            // Unity polls this instruction.
            m_TimeoutSeconds -= Time.deltaTime;
            if(m_TimeoutSeconds <= 0f)
                return false;
            else
                return (!m_WebViewObject.IsPageFinished());
		}
	}
}
