using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スクロールコンテンツ（このRectTransform）の子のうち、表示範囲に重なるものを調べ、
/// 範囲に入った・出た時にコールバックします（コールバックがなければ子のアクティブを切り替えます）
/// 表示範囲はスクロールビュー基準の座標です
/// </summary>
public class VisibleController : MonoBehaviour
{
	private Rect m_VisibleRect;
	private RectTransform m_ScrollView;
	private RectTransform m_Content;
	private Action<bool, GameObject> m_Callback;
	private HashSet<Transform> m_Visibles = new HashSet<Transform>();
	private List<Transform> m_Changes = new List<Transform>();

	/// <summary>
	/// 表示範囲とスクロールビュー、コールバックを設定（表示状態はリセット）
	/// </summary>
	public void Setup(Rect _VisibleRect, ref RectTransform _ScrollView, Action<bool, GameObject> _Callback = null)
	{
		m_VisibleRect = _VisibleRect;
		m_ScrollView = _ScrollView;
		m_Content = GetComponent<RectTransform>();
		m_Callback = _Callback;
		m_Visibles.Clear();
	}

	void LateUpdate()
	{
		if (m_Content == null)
		{
			return;
		}

		m_Visibles.RemoveWhere(_Child => _Child == null || _Child.parent != m_Content);

		Vector2 _Offset = GetContentOffset();
		m_Changes.Clear();
		for (int i = 0; i < m_Content.childCount; ++i)
		{
			Transform _Child = m_Content.GetChild(i);
			if (IsVisible(_Child, _Offset) != m_Visibles.Contains(_Child))
			{
				m_Changes.Add(_Child);
			}
		}

		foreach (Transform _Child in m_Changes)
		{
			bool _IsActive = m_Visibles.Add(_Child);
			if (!_IsActive)
			{
				m_Visibles.Remove(_Child);
			}

			if (m_Callback != null)
			{
				m_Callback(_IsActive, _Child.gameObject);
			}
			else
			{
				_Child.gameObject.SetActive(_IsActive);
			}
		}
	}

	/// <summary>
	/// スクロールビューから見たコンテンツの位置
	/// </summary>
	private Vector2 GetContentOffset()
	{
		Vector2 _Offset = Vector2.zero;
		for (Transform _Trs = m_Content; _Trs != null; _Trs = _Trs.parent)
		{
			if (_Trs == m_ScrollView)
			{
				return _Offset;
			}
			RectTransform _Rtrs = _Trs as RectTransform;
			if (_Rtrs != null)
			{
				_Offset += _Rtrs.anchoredPosition;
			}
		}
		return m_Content.anchoredPosition;
	}

	/// <summary>
	/// 子が表示範囲に重なっているか
	/// </summary>
	private bool IsVisible(Transform _Child, Vector2 _Offset)
	{
		Vector2 _Position = _Offset;
		Vector2 _Size = Vector2.zero;
		Vector2 _Pivot = Vector2.zero;
		RectTransform _Rtrs = _Child as RectTransform;
		if (_Rtrs != null)
		{
			_Position += _Rtrs.anchoredPosition;
			_Size = new Vector2(_Rtrs.sizeDelta.x * _Rtrs.localScale.x, _Rtrs.sizeDelta.y * _Rtrs.localScale.y);
			_Pivot = _Rtrs.pivot;
		}
		else
		{
			_Position += new Vector2(_Child.localPosition.x, _Child.localPosition.y);
		}

		float _MinX = _Position.x - _Size.x * _Pivot.x;
		float _MinY = _Position.y - _Size.y * _Pivot.y;
		return _MinX <= m_VisibleRect.x + m_VisibleRect.width && m_VisibleRect.x <= _MinX + _Size.x
			&& _MinY <= m_VisibleRect.y + m_VisibleRect.height && m_VisibleRect.y <= _MinY + _Size.y;
	}
}
