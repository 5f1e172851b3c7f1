/*
 * Builds a horizontal footer strip of episode cells inside a scroll view and destroys it again.
 * setEpisodes registers a visibility callback over a screen-sized rectangle, then passes the
 * episodes through CellInfoBuilder to ItemCellInfo. ItemCellInfo sizes the content, places one
 * cell per episode and wires its click and visibility handlers. A cell's inner contents exist only
 * while it is visible. Each created cell is kept in mObj, the list that setEpisodes creates and
 * Close destroys.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class FooterEpisodeListAdapter {
	

	static UnityEngine.Events.UnityAction<bool,GameObject> lc;
	public FooterEpisodeListAdapter () {
	}

	/// <summary>
	/// view is passed by ref so the new mObj list reaches the caller; later copies of the struct
	/// share this same list object.
	/// </summary>
	public void setEpisodes(List<ViewerMagazineConnection.Episode> episodes, ref CellInfoViewData view) {
		view.mObj = new List<GameObject> ();
		Vector2 rootRatio;
		Rect root;
		// On tablets the height is bounds.y plus bounds.z and the rectangle spans twice that
		// height left of the origin; otherwise it spans the screen width, e.g. width 1080 gives x
		// from -1080 to 0.
		if(Util.isTablet ())
		{
			var bounds = Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController> ().GetScreenSize (false);
			rootRatio = new Vector2 (bounds.x, bounds.y + bounds.z);
			root = new Rect (new Vector2 (-rootRatio.y * 2, 0), new Vector2 (rootRatio.y * 2, rootRatio.y));
		}
		else
		{
			rootRatio = Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController> ().GetScreenSize (false);
			root = new Rect(new Vector2(-rootRatio.x,0),rootRatio);
		}


		// The callback hands each visibility flag to the object's ViewCell, if it has one; each
		// cell's action is set through SetVisibleAction in ItemCellInfo.apply.
		view.scrollContent.GetComponent<VisibleController> ().Setup (root,ref view.scrollView, (bool isActive, GameObject obj) => {
			if(obj.GetComponent<ViewCell>())
			{
				obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);	
			}
		});

		CellInfoBuilder builder = new CellInfoBuilder (view);
		foreach (var info in episodes) {
			builder.add (info);
		}
		builder.apply ();
	}


	public void Close(CellInfoViewData view) {
		if (view.mObj == null) {
			return;
		}
		foreach(GameObject obj in view.mObj)
		{
			UnityEngine.GameObject.Destroy (obj);
		}
		// Clear empties the list shared with the caller's struct; the null assignment only changes
		// this copy.
		view.mObj.Clear ();
		view.mObj = null;
	}

	private class CellInfoBuilder {
		public CellInfoViewData viewData;

		private CellInfo mCellInfos;
		private List<ViewerMagazineConnection.Episode> mList;
		
		public CellInfoBuilder(CellInfoViewData view) {
			mList = new List<ViewerMagazineConnection.Episode> ();
			viewData = view;
			// Zeroing the size makes ItemCellInfo.apply start from zero content height.
			viewData.scrollContent.sizeDelta = new Vector2(0, 0);
		}
		
		
		public void add(ViewerMagazineConnection.Episode item) {
			mList.Add (item);
		}
		
		public void apply() {
			mCellInfos = new ItemCellInfo (mList);
			mCellInfos.apply(viewData);
		}
		
		
		
	}

	public struct CellInfoViewData
	{
		public int selectedEpisodeIndex ; 
		public RectTransform scrollView;
		public ScrollRect sRect;
		public RectTransform scrollContent;
		public GameObject prefabEpisode;
		public GameObject prefabEpisodeContents;
		public List<GameObject> mObj ;
		public UnityEngine.Events.UnityAction<int, int> OnClick;
	}

	private abstract class CellInfo {
		public abstract void apply(CellInfoViewData view) ;
	}


	private class ItemCellInfo : CellInfo {
		
		private List<ViewerMagazineConnection.Episode> items;
		public ItemCellInfo(List<ViewerMagazineConnection.Episode> items) {
			this.items = items;
		}
		
		public override void apply(CellInfoViewData view) {

			Vector2 basePosition = new Vector2(view.scrollContent.sizeDelta.x, view.scrollContent.sizeDelta.y);
			Vector2 position = new Vector2(basePosition.x, 0);
			Vector2 prefabSize = VectorExtension.Clone(view.prefabEpisode.GetComponent<RectTransform>().sizeDelta);
			// Content width is one prefab width per episode, e.g. 4 episodes of width 120 give
			// 480.
			basePosition.x =prefabSize.x * items.Count;
			view.scrollContent.sizeDelta = basePosition;
			float defaultPos = 0;
			for (int i = 0; i < items.Count; i++) {
				var item = items[i];
				var rtrs = PrefabUtil.Create<RectTransform>(view.prefabEpisode, view.scrollContent,false);
				view.mObj.Add(rtrs.gameObject);
				rtrs.name += "_" + i;

				// Contents are built when the cell becomes visible and destroyed when it is
				// hidden, so only visible cells hold thumbnails and text.
				rtrs.GetComponent<ViewCell>().SetVisibleAction((bool isActive) => {
					if(isActive) {
						makeCell(rtrs,item,view);
					} 
					else 
					{
						var cont = rtrs.Find("view_footer_episode_contents");
						if(cont) {
							UnityEngine.GameObject.DestroyImmediate(cont.gameObject);
						}
					}
					
				});

				// Cells run right to left: with 3 items of width 100, item 0 sits at x 200 and
				// item 2 at 0.
				position.x = prefabSize.x * (items.Count - i - 1);
				rtrs.anchoredPosition = new Vector2(position.x, position.y);

				// For 3 items of width 100, selected index 0 and a 300-wide view, this gives -200
				// - 50 - 150 = -400.
				if(i==view.selectedEpisodeIndex)
				{
					defaultPos = -(prefabSize.x*(items.Count - i - 1)) 
										-prefabSize.x/2 - view.scrollView.rect.width/2;
				}
				var item_copy = item;

				// OnClick fires only when ScrollRectExt exists and allows clicks; otherwise the
				// double-click check is cleared.
				rtrs.GetComponent<Button>().onClick.AddListener( ( ) => {

					LinkManager.DoubleClickCheck(	() => {
						var scroll = view.scrollView.GetComponent<ScrollRectExt>();
						if(scroll != null && scroll.IsEnableClick()) {
							view.OnClick(item_copy.id,item_copy.titleId);
						} else {
							LinkManager.ClearDoubleClickCheck();
						}
					});
				});
			}

			// A single cell or none disables horizontal scrolling; StopMovement then drops any
			// motion left from before.
			if(items.Count > 1) {
				view.scrollContent.anchoredPosition = new Vector2(defaultPos, view.scrollContent.sizeDelta.y);
				view.sRect.horizontal = true;
			} else {
				view.scrollContent.anchoredPosition = new Vector2(-view.scrollContent.rect.width, view.scrollContent.sizeDelta.y);
				view.sRect.horizontal = false;

			}
			view.sRect.StopMovement();
		}

		private void makeCell(RectTransform rtrs, ViewerMagazineConnection.Episode item, CellInfoViewData view)
		{
			// Checking first avoids a second contents child when the cell becomes visible again.
			if(!rtrs.FindChild("view_footer_episode_contents")) {
				PrefabUtil.Create<RectTransform>(view.prefabEpisodeContents, rtrs,false);
			}
			var baseButton = rtrs.FindChild("view_footer_episode_contents");
			if (!string.IsNullOrEmpty(item.thumbnailImageUrl))
			{
				var imageObj = baseButton.FindChild("ImageView");
				var image = imageObj.GetComponent<RawImage>();
				baseButton.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref image,item.thumbnailImageUrl,-1,-1,true
					,baseButton.FindChild("ImageView").GetComponent<RectTransform>().sizeDelta,2,true,"TexViewerActivity"));
			}
			baseButton.FindChild("Title").GetComponent<Text>().text = item.titleName;
			// UnRead is only ever hidden; fresh contents from the prefab bring it back on rebuild.
			if(item.isViewed)
			{
				baseButton.FindChild("UnRead").gameObject.SetActive(false);
			}




			// Works only when the cell name is "view_footer_episode_" plus the index appended in
			// apply; otherwise int.Parse throws.
			int selectPanel = int.Parse(	//以下アイテム番号を取り出すための計算
				rtrs.name.Substring("view_footer_episode_".Length, 
				                    rtrs.name.Length - "view_footer_episode_".Length));

			// Only the selected episode keeps its Frame.
			if(selectPanel != view.selectedEpisodeIndex) {
				baseButton.FindChild("Frame").gameObject.SetActive(false);
			}
			rtrs.gameObject.SetActive(true);
		}
	}
}
