using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スクロールリストのセル
/// 表示範囲に入った・出た時の処理と、セルが読み込んだ画像（TextureManagerのハンドル）を持つ
/// </summary>
public class ViewCell : MonoBehaviour
{
	private Action<bool> m_VisibleAction;
	private List<ulong> m_RawImageHandlers = new List<ulong>();

	/// <summary>
	/// 表示範囲に入った(true)・出た(false)時の処理を設定
	/// </summary>
	public void SetVisibleAction(Action<bool> _Action)
	{
		m_VisibleAction = _Action;
	}

	/// <summary>
	/// 表示範囲に入った・出た時の処理を実行
	/// </summary>
	public void ExecVisibleAction(bool _IsActive)
	{
		if (m_VisibleAction != null)
		{
			m_VisibleAction(_IsActive);
		}
	}

	/// <summary>
	/// TextureManager.Loadのハンドルを保持
	/// </summary>
	public void pushRawImagerHandler(ulong _Handle)
	{
		if (_Handle != 0)
		{
			m_RawImageHandlers.Add(_Handle);
		}
	}

	/// <summary>
	/// 保持している画像をすべて解放
	/// </summary>
	public void DestroyRawImages()
	{
		foreach (ulong _Handle in m_RawImageHandlers)
		{
			TextureManager.Unload(_Handle);
		}
		m_RawImageHandlers.Clear();
	}
}
