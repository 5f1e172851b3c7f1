using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// ScrollRectの拡張
	/// ドラッグ中・ドラッグ終了のイベント、引っ張って更新、最下部での自動読み込み、
	/// スクロール中のクリック抑止、ドラッグ操作の無効化（外部からスクロールさせる場合）
	/// </summary>
	public class ScrollRectExt : ScrollRect
	{
		const float PULL_TO_REFRESH_DISTANCE = 150.0f;		// 引っ張って更新に必要な距離
		const float CLICK_VELOCITY_LIMIT = 100.0f;			// この速さ以上で動いている間はクリックしない

		public UnityEvent eventOnDrag = new UnityEvent();			// ドラッグ中
		public UnityEvent eventOnEndDrag = new UnityEvent();		// ドラッグ終了
		public UnityEvent eventPullToRefresh = new UnityEvent();	// 引っ張って更新
		public UnityEvent eventAutoLoad = new UnityEvent();			// 最下部までスクロールした

		public float indicatorPercent = 0.0f;		// 引っ張って更新までの割合(0～1)
		public float scrollViewHeight = 0.0f;		// 表示されている高さ（自動読み込みの判定用）

		private bool m_EnableScrollControl = true;
		private bool m_IsDragging = false;
		private bool m_IsBottom = false;

		/// <summary>
		/// ドラッグによるスクロールの有効・無効
		/// </summary>
		public void EnableScrollControl(bool _Enable)
		{
			m_EnableScrollControl = _Enable;
		}

		/// <summary>
		/// クリックしてよいか（ドラッグ中・スクロール中でない）
		/// </summary>
		public bool IsEnableClick()
		{
			return !m_IsDragging && velocity.magnitude < CLICK_VELOCITY_LIMIT;
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (!m_EnableScrollControl) return;
			m_IsDragging = true;
			base.OnBeginDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (!m_EnableScrollControl) return;
			base.OnDrag(eventData);
			indicatorPercent = (content == null) ? 0.0f : Mathf.Clamp01(-content.anchoredPosition.y / PULL_TO_REFRESH_DISTANCE);
			eventOnDrag.Invoke();
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (!m_EnableScrollControl) return;
			m_IsDragging = false;
			base.OnEndDrag(eventData);
			bool _Refresh = 1.0f <= indicatorPercent;
			indicatorPercent = 0.0f;
			eventOnEndDrag.Invoke();
			if (_Refresh)
			{
				eventPullToRefresh.Invoke();
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			// 最下部に着いたら自動読み込み（コンテンツが表示より高い時だけ）
			if (content == null || scrollViewHeight <= 0.0f) return;
			float _ContentHeight = content.rect.height;
			bool _IsBottom = scrollViewHeight < _ContentHeight && _ContentHeight <= content.anchoredPosition.y + scrollViewHeight;
			if (_IsBottom && !m_IsBottom)
			{
				eventAutoLoad.Invoke();
			}
			m_IsBottom = _IsBottom;
		}
	}
}
