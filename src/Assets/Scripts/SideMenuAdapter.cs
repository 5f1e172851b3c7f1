/*
 * Fills the side menu list. setMenuItems keeps only the magazines whose type matches the tab
 * number and wraps each one in an ItemCellInfo through a CellInfoBuilder. apply then creates one
 * cell per item, stacked downward under scrollContent. Each cell reads the content's height as its
 * top offset and grows it, so cells appear in add order. Created objects and texture handles go
 * into the view's lists, and Close releases them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// サイドメニュー用のアダプタクラス
/// </summary>
public class SideMenuAdapter {

	/// <summary>
	/// セルに渡す情報
	/// </summary>
	public struct CellInfoViewData {
		public RectTransform 	scrollContent;	// ScrollView > Viewport > Content の RectTransform
		public GameObject		prefabCell;
		public List<GameObject> mObj;
		public List<ulong> m_ImageHandles;
		public UnityAction<int, int> OnClick;	// タッチしたときの処理
	}

	/// <summary>
	/// セルにメニューの情報をセットする
	/// </summary>
	/// <param name="menu">　メニュー情報　</param>
	/// <param name="tabNo">　タブ番号　</param>
	/// <param name="view">　出力先　</param>
	public void setMenuItems(MagazineMenuConnection.Response menu, int tabNo, ref CellInfoViewData view) {

		// Counts only the items kept for this tab, while i stays the index in the whole list.
		// Example: types [1,2,1] on tab 1 give (itemNo, itemNoPerMagazine) pairs (0,0) and (2,1).
		int itemNoPerMagazine = 0; //何冊目かを計算

		// ビュー情報を初期化
		view.mObj = new List<GameObject>();
		// The lists are created before the builder copies this struct, so the copy and the
		// caller's view share the same lists.
		view.m_ImageHandles = new List<ulong>();

		// 出力先デバイス情報をビューデータで初期化
		var builder = new CellInfoBuilder (view);

		int itemNum = menu.magazines.Count;
		for (int i = 0; i < itemNum; ++i) {
			var item = menu.magazines[i];
			if (item.type != tabNo) continue;	// フィルタリング処理

			builder.add (item, i, itemNoPerMagazine);
			itemNoPerMagazine++;
		}
		builder.apply();

	}
	
	/// <summary>
	/// Takes the view by value and works through the shared lists: it unloads each texture handle,
	/// then destroys each cell object.
	/// </summary>
	public void Close(CellInfoViewData view) {
		if (null != view.m_ImageHandles) {
			int count = view.m_ImageHandles.Count;
			for (int index = 0; index < count; ++index) {
				TextureManager.Unload(view.m_ImageHandles[index], true);
			}
			view.m_ImageHandles.Clear();
			view.m_ImageHandles = null;
		}

		if (null != view.mObj) {
			int count = view.mObj.Count;
			for (int i = 0; i < count; ++i) {
				UnityEngine.Object.Destroy (view.mObj [i]);
				view.mObj [i] = null;
			}
			view.mObj.Clear ();
			view.mObj = null;
		}

		view.OnClick = null;
	}

	#region セルの Model View 関連の操作。　※コントローラは無視
	// -------------------------------------------------------------------
	// オブジェクト生成
	// -------------------------------------------------------------------
	/// <summary>
	/// セルビルダー
	/// </summary>
	private class CellInfoBuilder {
		public CellInfoViewData viewData;
		private List<CellInfo> cellInfos;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="view">出力先デバイス</param>
		public CellInfoBuilder(CellInfoViewData view) {
			cellInfos = new List<CellInfo>();
			this.viewData = view;
			// Content height starts at zero because each cell's apply uses the current height as
			// its top offset.
			this.viewData.scrollContent.sizeDelta = new Vector2(0, 0);
		}

		public void add(MagazineMenuConnection.Magazine item, int no, int no_per_magazine) {
			cellInfos.Add(new ItemCellInfo(item, no, no_per_magazine));
		}

		public void apply() {
			int size = cellInfos.Count;
			for (int i = 0; i < size; ++i) {
				cellInfos[i].apply(viewData);
			}
		}
	}

	/// <summary>
	/// セル情報の基底クラス
	/// </summary>
	private abstract class CellInfo {
		public abstract void apply(CellInfoViewData view);
	}

	/// <summary>
	/// 誌面上の１アイテム分のセル
	/// </summary>
	private class ItemCellInfo : CellInfo {

		private MagazineMenuConnection.Magazine item;
		private int itemNo;
		private int itemNoPerMagazine;

		public ItemCellInfo(MagazineMenuConnection.Magazine item, int no, int no_per_magazine) {
			this.item = item;
			itemNo = no;
			itemNoPerMagazine = no_per_magazine;
		}

		public override void apply(CellInfoViewData view) {
			Vector2 allSizeDelta = new Vector2 (0.0f, view.scrollContent.sizeDelta.y);
			Vector2 posStep = new Vector2(0.0f, - allSizeDelta.y);	// 画面左上からのオフセット（なので .y がマイナス）

			RectTransform itemDefaultRect = view.prefabCell.GetComponent<RectTransform>();

			// Each cell advances the content by the prefab height minus 10.125.
			allSizeDelta.y += itemDefaultRect.sizeDelta.y - 10.125f;
			
			view.scrollContent.sizeDelta = allSizeDelta;
			
			var cell = PrefabUtil.Create<RectTransform>(view.prefabCell, view.scrollContent, false);
			view.mObj.Add(cell.gameObject);

			// 配置処理
			cell.anchoredPosition = new Vector2(posStep.x, posStep.y);
			
			var panel = cell.Find("Base");

			var rawImage = panel.Find("Thumbnail").GetComponent<RawImage>();
			Vector2 thumbnailSizeDelta = VectorExtension.Clone(rawImage.GetComponent<RectTransform>().sizeDelta);

			var dateTxt = panel.Find("Date").GetComponent<Text>();
			var issueTxt = panel.Find("Issue").GetComponent<Text>();
			var issueNewImage = panel.Find("New").gameObject;
			var badgeFree = panel.Find("BadgeFree");
			var badgeBookShelf = panel.Find("BadgeBookshelf");

			// Badge 2 shows the free badge and badge 3 the bookshelf badge; whichever badge object
			// is not used is destroyed.
			if (item.badge == 2)
			{//無料
				badgeFree.gameObject.SetActive(true);
			}
			else
			{
				GameObject.Destroy(badgeFree.gameObject);
			}
			if (item.badge == 3)
			{//本棚
				badgeBookShelf.gameObject.SetActive(true);
			}
			else
			{
				GameObject.Destroy(badgeBookShelf.gameObject);
			}

			// No texture is loaded for an empty thumbnail URL, and no handle is recorded.
			if (!string.IsNullOrEmpty(item.thumbnail)) {
				view.m_ImageHandles.Add(TextureManager.Load(ref rawImage, item.thumbnail, -1, -1, true, thumbnailSizeDelta, 1.0f, false, string.Empty));
			}
			dateTxt.text = item.dateText;
			issueTxt.text = StringUtil.getIssueString(item.year, item.issue, item.type);

			if (item.is_new == 1) {
				issueNewImage.SetActive(true);
				// For a new item the date text is shifted right by the new-image width plus 10.
				TransformExtensions.AddAnchoredPositionX(dateTxt.GetComponent<RectTransform>(), 10f + issueNewImage.GetComponent<RectTransform>().sizeDelta.x);
			}
			else {
				issueNewImage.SetActive(false);
			}

			// 無料、本棚の場合背景の色を変える
			if (item.badge == 3 || item.badge == 2)
			{
				if (item.type == 1)
				{
					panel.GetComponent<Image>().color = new Color32(255, 209, 209, 255);
				}
				else
				{
					panel.GetComponent<Image>().color = new Color32(198, 216, 255, 255);
				}
			}
			else
			{
				panel.GetComponent<Image>().color = Color.white;
			}
			// Type 2 cells also get a dark blue cell background.
			if(item.type == 2){
				cell.GetComponent<Image>().color = new Color32(2,71,157,255);
			}
			
			// クリック処理を登録
			cell.GetComponent<Button>().onClick.AddListener(delegate() {
				LinkManager.DoubleClickCheck(delegate(){
					// Reports the index in the full magazine list and the position within this
					// tab.
					view.OnClick(itemNo, itemNoPerMagazine);
				});
			});
		}
	}

	#endregion

}
