using UnityEngine;

/// <summary>
/// リクエストが終わる（破棄済みになる）まで待機する
/// </summary>
public class WaitForNetworkRequest : CustomYieldInstruction {
	private NetworkRequest.RequestDesc m_Desc;

	public WaitForNetworkRequest(NetworkRequest.RequestDesc _Desc) {
		m_Desc = _Desc;
	}

	public override bool keepWaiting {
		get {
			return m_Desc != null && !m_Desc.m_Disposed;
		}
	}
}
