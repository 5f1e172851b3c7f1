/*
 * Builds the scrollable magazine page. setMagazine sorts a magazine's episodes and passes them,
 * with its events, to a private CellInfoBuilder. The builder turns them into an ordered list of
 * CellInfo objects, and each one's apply creates Unity UI objects under scrollContent. Layout
 * stacks downward: each apply reads the content's current height as its top offset and then sets a
 * new height, so cells must be applied in list order. Top-level objects go into
 * CellInfoViewData.mObj so Close can destroy them. Episode cells fill in their contents lazily
 * through ViewCell visibility callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 誌面アダプタクラス
/// </summary>
public class MagazineAdapter
{
	/// <summary>
	/// セルに渡す情報
	/// </summary>
	public class CellInfoViewData {
		public RectTransform scrollView;  // ScrollView の RectTransform
		public RectTransform	scrollContent;	// ScrollView > Viewport > Content の RectTransform
		public GameObject prefabHeader;
		public GameObject prefabEpisode;
		public GameObject prefabEpisodeE;
		public GameObject prefabSeparator;
		public UnityAction<int, MagazineAllConnection.Episode> OnClick;	// 誌面画像の click 時によばれる delegate （ⅰ　誌面ＩＤ、ⅱ　話本体 ）

		/// <summary>
		/// Each top-level object created under scrollContent is appended here so Close can destroy
		/// it; setMagazine replaces the list on each call.
		/// </summary>
		public List<GameObject> mObj;
		/// <summary>
		/// Texture handles that Close unloads; setMagazine starts it empty.
		/// </summary>
		public List<ulong> m_ImageHandles;

		/// <summary>
		/// Copied from the magazine's id and passed back as the first argument of OnClick.
		/// </summary>
		public int magazineId;
	}

	/// <summary>
	/// Static, so the one-time setup in setMagazine runs once for all instances, and the tablet
	/// flag and font it sets are shared by every builder and cell.
	/// </summary>
	private static bool m_IsInit = false;
	private static bool m_IsTablet = false;
	private static Font m_Font;
	/// <summary>
	/// Overwritten on every setMagazine call; the click and drag callbacks read it only when they
	/// fire, so they use the activity from the latest call.
	/// </summary>
	private static MainActivity m_MainActivity = null;

	/// <summary>
	/// 誌面の掲載をセットする
	/// </summary>
	/// <param name="magazine">　誌面情報　</param>
	/// <param name="view">　セルに渡す情報　</param>
	/// <param name="_MainActivity">　メインアクティビティ　</param>
	public void setMagazine (MagazineAllConnection.Magazine magazine, ref CellInfoViewData view, MainActivity _MainActivity) {
		m_MainActivity = _MainActivity;
		// Tablet detection and the built-in Arial font are resolved once; the font is used for the
		// point badge text in makeCell.
		if (!m_IsInit) {		// 誌面アダプタ固有の初期化処理
			m_IsInit = true;
			m_IsTablet = Util.isTablet();
			m_Font = (Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font);
		}

		// Fresh lists on every call, so Close must run on the previous contents first, otherwise
		// the references to those objects are dropped here.
		view.mObj = new List<GameObject>();
		view.m_ImageHandles = new List<ulong>();

		List<MagazineAllConnection.Episode> listThumbnail = new List<MagazineAllConnection.Episode> ();
		List<MagazineAllConnection.Episode> listPublic = new List<MagazineAllConnection.Episode> ();
		List<MagazineAllConnection.Episode> listPrivate = new List<MagazineAllConnection.Episode> ();

		view.magazineId = magazine.id;

		// 0. 分類する
		int magazineEpsodesNum = magazine.episodes.Count;
		// Each episode goes into exactly one bucket: a non-empty thumbnail URL wins, then a start
		// time, otherwise it lands in the no-start-time bucket. Example: A (thumbnail), B (start
		// time only), C (neither) give [A], [B], [C].
		for (int i = 0; i < magazineEpsodesNum; ++i) {
			var e = magazine.episodes [i];
			if (!string.IsNullOrEmpty (e.title.thumbnailImageUrl)) {
				listThumbnail.Add (e);
			} else if (e.startTime != null) {
				listPublic.Add (e);
			} else {
				listPrivate.Add (e);
			}
		}

		// 1. Builder を作る
		var builder = new CellInfoBuilder (view);

		// 2. セルに情報を「足し込む」（構築）
		// 2.1 イベントを足し込む
		builder.setEvent (magazine.events);

		// Without separators, or when every episode has a thumbnail, episodes keep their server
		// order and are packed into rows; the three buckets go unused then.
		if (!magazine.showsSeparator
			|| (listThumbnail.Count == magazine.episodes.Count)) {
			// 2.2 セパレータはなしで足し込む
			int size = magazine.episodes.Count;
			for (int i = 0; i < size; ++i) {
				builder.add (magazine.episodes [i]);
			}
			// 3. セルを実際に作る
			builder.build ();
		} else {
			// 2.3.1 サムネイル付きの話を先に足し込む
			int sizeForThumbnails = listThumbnail.Count;
			for (int i = 0; i < sizeForThumbnails; ++i) {
				builder.add (listThumbnail [i]);
			}

			// 2.3.2 公開開始日でソートする
			listPublic.Sort (
				(MagazineAllConnection.Episode ep1, MagazineAllConnection.Episode ep2)
				=> Nullable.Compare (ep1.startTime, ep2.startTime)
			);

			// 2.3.3 公開開始日ごとに横に足し込む
			{
				// MinValue marks that no date has been seen yet, so the first public episode
				// always opens a group with a separator.
				DateTime lastTime = DateTime.MinValue;
				int sizeOfPublicPeriod = listPublic.Count;
				for (int i = 0; i < sizeOfPublicPeriod; ++i) {
					var current_startTime = listPublic [i].startTime.Value;

					// 2.3.3.1 日付が同じでないなら
					if (lastTime == DateTime.MinValue || !lastTime.Equals (current_startTime)) {
						lastTime = current_startTime;
						// DayOfWeek counts Sunday as 0, so this gives 1 for Sunday up to 7 for
						// Saturday for getStringForWeekday.
						var byDw = (int)current_startTime.DayOfWeek + 1;
						// 2.3.3.2 セパレータをセル列に足し込む（構築）
						var value = StringBufferTemporary.Sbt.medium + StringExtensions.Formats ("{0}月{1}日（{2}）更新", new object[] { current_startTime.Month, current_startTime.Day, StringUtil.getStringForWeekday (byDw) });
						// Adding a separator closes any partly filled row first, so each date
						// group starts on a new row.
						builder.add ((string)value,magazine.type);
					}

					// 2.3.3.3 話本体をセル列に足し込む（構築）
					builder.add (listPublic [i]);
				}
			}

			// 2.3.4 公開開始日のない話を足し込む
			if (listPrivate.Count > 0) {
				// Episodes without a start time form one final group under a single separator,
				// added only when there are any.
				builder.add ("スペシャル",magazine.type);

				int sizeOfPrivate = listPrivate.Count;
				for (int i = 0; i < sizeOfPrivate; ++i) {
					builder.add (listPrivate [i]);
				}
			}
			// 3. セルを実際に作る
			builder.build ();
		}

		// 4. セル表示
		builder.apply ();
	}

	/// <summary>
	/// Unloads each recorded texture handle, then destroys each recorded object, first letting any
	/// child Carousel release its own objects. The lists are then cleared and set to null on the
	/// shared view, so a repeated call does nothing.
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
				if(view.mObj[i] != null && view.mObj[i].GetComponentInChildren<Carousel>() != null) {
					view.mObj[i].GetComponentInChildren<Carousel>().DestoryObjects();
				}
				UnityEngine.Object.Destroy (view.mObj [i]);
				view.mObj [i] = null;
			}
			view.mObj.Clear ();
			view.mObj = null;
		}
	}

	#region セルの Model View 関連の操作。　※コントローラは無視
	/// <summary>
	/// セルビルダー
	/// </summary>
	private class CellInfoBuilder {

		/// <summary>
		/// The same view object setMagazine holds; cells append to its lists and resize its
		/// content.
		/// </summary>
		public CellInfoViewData viewData;
		/// <summary>
		/// Cells per row: 3 on tablets, 2 otherwise.
		/// </summary>
		private int numClms;
		/// <summary>
		/// Cells in display order; apply walks it front to back.
		/// </summary>
		private List<CellInfo> mCellInfos;
		private List<MagazineAllConnection.EventDat> mEvents;
		
		/// セル１行（横方向に複数セル）分のリスト
		private List <MagazineAllConnection.Episode> mList;

		// ------------------------------------------------------------------
		// オブジェクト生成系
		// ------------------------------------------------------------------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="view">出力先デバイス</param>
		public CellInfoBuilder (CellInfoViewData view) {
			numClms = (m_IsTablet ? 3 : 2);
			mCellInfos = new List<CellInfo>();
			mList = new List <MagazineAllConnection.Episode> ();
			viewData = view;
			// Content height starts at zero because every cell's apply uses the current height as
			// its top offset.
			viewData.scrollContent.sizeDelta = new Vector2 (0, 0);
		}

		// ------------------------------------------------------------------
		// 横に足し込む系（継ぎ足し判定なし）
		// ------------------------------------------------------------------

		/// <summary>
		/// 現在保持しているリストと Cell Info の構築をして次の行へ
		/// </summary>
		public void NextRow ()
		{
			// An empty pending row produces no cell, so extra flushes add nothing.
			if (mList.Count > 0) {
				mCellInfos.Add (new EpisodeCellInfo (mList));
				// A new list is needed because the EpisodeCellInfo keeps the old one.
				mList = new List <MagazineAllConnection.Episode> ();
			}
		}

		/// <summary>
		/// 指定のアイテムを保持するリストを作る
		/// （ＣＥＬＬ　ｉｎｆｏ　は作らない）
		/// </summary>
		/// <param name="episode">リストに登録する1項目</param>
		public void add (MagazineAllConnection.Episode episode)
		{
			mList.Add (episode);
			
			// 1行分たまったら次の行へ
			if(mList.Count == numClms)
				NextRow ();
		}
		/// <summary>
		/// 指定のアイテムを保持する単体のリストを作る
		/// </summary>
		/// <param name="title">リストに登録する項目(Separator)</param>
		public void add (string title, int magazineType)
		{
			// The episode add flushes as soon as a row fills, so the pending list is always
			// shorter than numClms here, and any partial row is flushed before the separator.
			if(mList.Count < numClms)
				NextRow ();
			mCellInfos.Add(new SeparatorCellInfo(title,magazineType));	
		}
		public void setEvent (List<MagazineAllConnection.EventDat> events)
		{
			mEvents = events;
		}
		public List<CellInfo> build ()
		{
			// The event carousel goes to index 0 so it is applied first and sets the height that
			// later cells stack below. The final NextRow flushes the last partial row. Call this
			// once after all add calls and before apply.
			if( mEvents != null && mEvents.Count > 0 ) {
				mCellInfos.Insert(0, new EventCellInfo(mEvents)); // 先頭に追加
			}
			NextRow();
			return mCellInfos;
		}
		public void apply ()
		{
			// Order matters: each cell's apply reads the content height left by the ones before
			// it.
			int size = mCellInfos.Count;
			for (int i = 0; i < size; ++i) {
				mCellInfos [i].apply (viewData);
			}
		}
	}

	/// <summary>
	/// セル情報の基底クラス
	/// </summary>
	private abstract class CellInfo
	{
		public abstract void apply (CellInfoViewData view);
	}

	// CellInfoSeparator 等で使用するデータ情報セット
	public class SeparatorCellData{
		public string title;
		public Color beltColor;	
		public SeparatorCellData(string t,Color c){
			title = t;
			beltColor = c;		
		}
	}

	/// 広告トップ情報セット
	private class EventCellInfo : CellInfo
	{
		/// <summary>
		/// 誌面に乗せる情報
		/// </summary>
		private List<MagazineAllConnection.EventDat> events;
		
		// -------------------------------------------------------------------
		// オブジェクト生成
		// -------------------------------------------------------------------
		public EventCellInfo(List<MagazineAllConnection.EventDat> events) {
			this.events = events;
		}
		
		// -------------------------------------------------------------------
		// ビューの操作
		// -------------------------------------------------------------------
		
		/// <summary>
		/// 誌面に情報をセットする
		/// </summary>
		/// <param name="view">セルに渡す情報</param>
		public override void apply (CellInfoViewData view) {
			// With an empty list nothing is built, and the link handling at the end is skipped as
			// well.
			if (events.Count == 0) {
				return;
			}
			Vector2 canvasSizeDelta = Constant.Static.RtrsCanvas.sizeDelta;

			//--- Carousel
			float blank_x = m_IsTablet ? 26.0f : 13.0f;	// 余白空け幅
			const float aspectRatio = 2.55f;	// 縦横比
			
			//--- Carousel
			float carouselWidthDevice = canvasSizeDelta.x;
			float carouselWidth = carouselWidthDevice - (blank_x * 2.0f);
			// Worked example on a 1080-wide phone canvas: width 1080 − 26 = 1054, height 1054 /
			// 2.55 ≈ 413.3, total ≈ 413.3 + 26 + 30 ≈ 469.3.
			float carouselHeight = carouselWidth / aspectRatio;
			float bottomHeight = 30.0f;
			float allHeight = (carouselHeight + (blank_x * 2.0f)) + bottomHeight;
			
			//--- Mask
			GameObject objMask = new GameObject();
			objMask.isStatic = true;
			objMask.transform.SetParent(view.scrollContent);
			objMask.name = "MagazineTopCarouselMask";	// 名前
			objMask.AddComponent<Image>().color = Color.white;
			objMask.AddComponent<Mask>();
			RectTransform rectTransformMask = objMask.GetComponent<RectTransform>();
			rectTransformMask.anchorMax = new Vector2(0.0f, 1.0f);	// anchoredPosition	は画面左上からのオフセット（なので .y がマイナス）
			rectTransformMask.anchorMin = new Vector2(0.0f, 1.0f);
			rectTransformMask.pivot = new Vector2(0.0f, 1.0f);
			rectTransformMask.sizeDelta = new Vector2(carouselWidth, allHeight);
			rectTransformMask.anchoredPosition = new Vector2(blank_x, 0.0f);
			rectTransformMask.localScale = Vector3.one;
			view.mObj.Add (objMask);
			//Carousel
			{
				List<string> urls = new List<string>();
				// Image URLs are added in reverse event order; the click handler undoes this when
				// it maps the selected page back to an event.
				for (int i = events.Count - 1; 0 <= i; --i) {
					urls.Add (events [i].imageUrl);
				}
				
				Transform tranCarousel = PrefabUtil.Create ("prefab/Carousel", objMask.transform, false);
				Carousel carousel = tranCarousel.GetComponent<Carousel> (); // Prefabname が "Carousel" かつ Carousel.cs が付加されていることが前提
				RectTransform rectTransformCarousel = tranCarousel.GetComponent<RectTransform> ();
				rectTransformCarousel.anchorMax = new Vector2 (0.0f, 1.0f);
				rectTransformCarousel.anchorMin = new Vector2 (0.0f, 1.0f);
				rectTransformCarousel.pivot = new Vector2 (0.0f, 1.0f);
				carousel.name = "MagazineTopCarousel";
				carousel.m_Mode = Carousel.MODE.LOOP_HORIZONTAL; // 横ループモード
				carousel.m_FlickSensitivity = 4.0f;
				carousel.m_AutoPaging = true;
				carousel.m_PageConstraint = true;
				carousel.m_IndicatorOffset = (m_IsTablet ? -(170 * 3) : -215);
				carousel.m_IndicatorStride = 40.0f;
				carousel.m_IndicatorScale = 0.5f;
				carousel.m_IndicatorColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
				carousel.m_IndicatorSelectedColor = new Color (1.0f, 0.0f, 0.0f, 1.0f);
				carousel.m_ClickUpCallback = delegate(Carousel _Carousel, UnityEngine.EventSystems.BaseEventData bed) {
					
					LinkManager.DoubleClickCheck(delegate(){
						// Taps that arrive while the list is scrolling are ignored, and the
						// double-click guard is reset.
						if (!m_MainActivity.IsScrollMoving()) {
							// セルを押した時の処理
							int index = events.Count - 1 - _Carousel.m_SelectedIndex;
							CALLEVEL.GAManager.instance.sendEvent("003_gotop_banner_L", "bannerL", events[index].id);
							string url = events[index].url; // carousel.m_Objectsの順番は画像の順番と対応しない
							
							// #で始まるurlは特殊処理
							if ( url != string.Empty && url.Substring(0, 1) == "#" ) {
								url = url.Substring(1);
								LinkManager.instance.launchActivity(url, true);
								return;
							}
							
							Uri uri = new Uri(url);
							if ( uri.Scheme.Equals("magazinepocket") ) { // magazinepocket:// スキームの場合はアプリ内遷移
								LinkManager.instance.launchActivity(url, true);
								
							} else {	// http の場合は ブラウザ起動
								m_MainActivity.ProcessCoroutine( m_MainActivity.ShowWebView(url) );
							}
						}
						else {
							LinkManager.ClearDoubleClickCheck();
						}
					});
				};
				carousel.m_BeginDragCallback = delegate(Carousel _Carousel, UnityEngine.EventSystems.BaseEventData bed) {
					m_MainActivity.OnBeginDragFromBanner(_Carousel, bed);
				};
				carousel.m_DragCallback = delegate(Carousel _Carousel, UnityEngine.EventSystems.BaseEventData bed) {
					m_MainActivity.OnDragFromBanner(_Carousel, bed);
				};
				carousel.m_EndDragCallback = delegate(Carousel _Carousel, UnityEngine.EventSystems.BaseEventData bed) {
					m_MainActivity.OnEndDragFromBanner(_Carousel, bed);
				};
				
				carousel.LoadObjects (urls.ToArray (), canvasSizeDelta.x, carouselWidth, carouselHeight, 15.0f, "TexMainActivity");
				// The carousel is canvas-wide, so it is shifted left by blank_x to line up with
				// the canvas edge inside the offset mask.
				carousel.SetPosition (-blank_x, 0.0f);
				carousel.SetSize (canvasSizeDelta.x, allHeight);
				//内側背景
				Image bg = tranCarousel.GetComponent<Image> ();
				bg.color = new Color (239.0f / 255.0f, 239.0f / 255.0f, 239.0f / 255.0f, 1.0f);
			}
			
			// 表示領域のサイズを再度調整
			view.scrollContent.sizeDelta = new Vector2 (canvasSizeDelta.x, allHeight);

			// A pending event_id link parameter is acted on once the banner exists, and the
			// pending link is then finished.
			if(LinkManager.instance.hasParam("event_id")) {
				int eventId = LinkManager.instance.getParam("event_id");
				LinkManager.instance.LoadEventAndLaunch(eventId);
			}
			LinkManager.instance.finishLink();
		}
	}

	/// <summary>
	/// 誌面上の境界線セル
	/// </summary>
	private class SeparatorCellInfo : CellInfo
	{
		public string title;
		public Color beltColor;

		public SeparatorCellInfo(string title, int magazineType) {
			this.title = title;
			// magazineType 1 gets a red belt; any other value gets a blue one.
			this.beltColor = (magazineType == 1 ? new Color32(230,0,18,255) : new Color32(0,51,157,255));
		}

		/// <summary>
		/// 誌面にセパレータセル情報をセットする
		/// </summary>
		/// <param name="view">セルに渡す情報</param>
		public override void apply (CellInfoViewData view) {
			// The separator is placed at the current bottom of the content, and the content then
			// grows by the prefab's height.
			Vector2 allSizeDelta = new Vector2 (0.0f, view.scrollContent.sizeDelta.y);	// 縦の位置だけ引き継ぐ。xは使わない、0にしておく
			Vector2 posStep = new Vector2 (0.0f, -allSizeDelta.y);	// 画面左上からのオフセット（なので .y がマイナス）
			Vector2 defSizeDelta = VectorExtension.Clone (view.prefabSeparator.GetComponent<RectTransform> ().sizeDelta);
			// Width is fixed per device class instead of taken from the prefab.
			defSizeDelta.x = m_IsTablet ? 2592.0f : 1080.0f;

			allSizeDelta.y += defSizeDelta.y;
			view.scrollContent.sizeDelta = allSizeDelta;

			var transform = PrefabUtil.Create<RectTransform> (view.prefabSeparator, view.scrollContent, false);
			view.mObj.Add (transform.gameObject);

			// 配置処理
			transform.anchoredPosition = new Vector2 (posStep.x, posStep.y);
			transform.sizeDelta = new Vector2 (defSizeDelta.x, defSizeDelta.y);
			var panel = transform.Find ("Panel").GetComponent<Image> ();
			panel.color = beltColor;

			panel.GetComponentInChildren<Text> ().text = title;
			// The separator is left inactive by this method.
			transform.gameObject.SetActive (false);	// 非表示に設定
		}
	}

	/// <summary>
	/// 誌面上の１話分のセル
	/// </summary>
	private class EpisodeCellInfo : CellInfo
	{
		/// <summary>
		/// 行に乗る話データ
		/// </summary>
		private List<MagazineAllConnection.Episode> episodes;

		// -------------------------------------------------------------------
		// オブジェクト生成
		// -------------------------------------------------------------------
		public EpisodeCellInfo (List<MagazineAllConnection.Episode> episodes) {
			this.episodes = episodes;
		}

		// -------------------------------------------------------------------
		// ビューの操作
		// -------------------------------------------------------------------

		/// <summary>
		/// 誌面にセルを１行分セットする
		/// </summary>
		/// <param name="view">セルに渡す情報</param>
		public override void apply (CellInfoViewData view) {
			float startTime = Time.realtimeSinceStartup;
				// セルの配置位置
			Vector2 posStep;

			// セルのサイズ
			Vector2 defSizeDelta;

			float addWidth = 0.0f;	// 表示領域の横幅
			//View.sizeDelta
			Vector2 viewSizeDelta = view.scrollContent.sizeDelta;
			Vector2 allSizeDelta = new Vector2 (addWidth, viewSizeDelta.y);
			posStep = new Vector2 (0.0f, -allSizeDelta.y);	// 画面左上からのオフセット（なので .y がマイナス）
			// Row height is the episode prefab's height, scaled by 1.6 on tablets to match the
			// cells scaled below.
			defSizeDelta = VectorExtension.Clone (view.prefabEpisode.GetComponent<RectTransform> ().sizeDelta);
			if (m_IsTablet) {
				defSizeDelta *= 1.6f;
			}

			// The whole row adds one cell height to the content, however many episodes it holds.
			allSizeDelta.y += defSizeDelta.y;	// 表示領域のサイズを足す
			view.scrollContent.sizeDelta = allSizeDelta;

			int episodesNum = episodes.Count;
			for (int i = 0; i < episodesNum; ++i) {
				// 刺しプレハブ作成
				MagazineAllConnection.Episode ep = episodes [i];

				// Only the prefabEpisodeE shell is created now; its contents are built when
				// ViewCell reports it visible.
				var rtrs = PrefabUtil.Create<RectTransform> (view.prefabEpisodeE, view.scrollContent, false);
				view.mObj.Add (rtrs.gameObject);
				if (m_IsTablet) {
					rtrs.localScale = new Vector3 (1.6f, 1.6f, 1.0f);
				}

				rtrs.anchoredPosition = new Vector2 (posStep.x, posStep.y);	// 左端から順に配置
				// The next cell starts one cell width to the right, so a row of up to numClms
				// episodes runs left to right.
				posStep.x += defSizeDelta.x;
				
				// 可視状態が変更したときのイベントハンドラを登録				
				rtrs.GetComponent<ViewCell> ().SetVisibleAction (delegate(bool isActive) {
					if (isActive){
						makeCell(rtrs, ep, view);
					}else{
						rtrs.GetComponent<ViewCell> ().DestroyRawImages ();
						var puntps = rtrs.Find ("view_magazine_episode");
						if(puntps){
							GameObject.DestroyImmediate(puntps.gameObject);
						}
						rtrs.GetComponent<Button> ().onClick.RemoveAllListeners ();
					}
				});
			}
		}
		
		private void makeCell(RectTransform rtrs,MagazineAllConnection.Episode ep, CellInfoViewData view){

			// An existing inner view is reused if present; otherwise one is created from
			// prefabEpisode and looked up by the name view_magazine_episode, which the prefab's
			// root must carry.
			var episodeTransform = rtrs.Find ("view_magazine_episode");
			if (null == episodeTransform) {
				PrefabUtil.Create<RectTransform> (view.prefabEpisode, rtrs, false);
				episodeTransform = rtrs.Find ("view_magazine_episode");
			}
			var rawTexture = episodeTransform.Find ("thumbnail").GetComponent<RawImage> ();
			Vector2 thumbnailSizeDelta = VectorExtension.Clone (rawTexture.GetComponent<RectTransform> ().sizeDelta);
			Transform colmTran = rawTexture.transform;
			Text ttlName = colmTran.Find ("view_magazine_episode_title").GetComponent<Text> ();
			Text subName = colmTran.Find ("view_magazine_episode_subtitle").GetComponent<Text> ();
			Transform newImage = colmTran.Find ("view_magazine_episode_new_image");
			Transform startTimeBase = colmTran.Find ("view_magazine_episode_update_date_base");
			bool hasImageUrl = ep.title.thumbnailImageUrl != null && (ep.title.thumbnailImageUrl.Length > 0);

			// 値の登録	
			ttlName.text = ep.title.name;
			subName.text = ep.name;
			newImage.gameObject.SetActive (ep.isNew);
			// The free-from date shows only for episodes that have a start time and no thumbnail,
			// written as month/day followed by the suffix.
			if (ep.startTime != null && !hasImageUrl) {
				startTimeBase.gameObject.SetActive (true);
				startTimeBase.GetComponentInChildren<Text> ().text = (string)(StringBufferTemporary.Sbt.medium + (ep.startTime ?? DateTime.MinValue).ToString ("M/d") + "から無料");
			} else {
				startTimeBase.gameObject.SetActive (false);
			}
			
			// Uses the colour thumbnail when one exists, otherwise the greyscale one; the handle
			// goes to the ViewCell so hiding the cell can release it.
			if (hasImageUrl) {
				rtrs.GetComponent<ViewCell> ().pushRawImagerHandler (TextureManager.Load (ref	rawTexture, ep.title.thumbnailImageUrl, -1, -1, true, thumbnailSizeDelta, 1.0f, false, "TexMainActivity"));
			} else {
				rtrs.GetComponent<ViewCell> ().pushRawImagerHandler (TextureManager.Load (ref	rawTexture, ep.title.grayscaleThumbnailImageUrl, -1, -1, true, thumbnailSizeDelta, 1.0f, false, "TexMainActivity"));
			}

			rawTexture = null;
			// クリック処理を登録
			MagazineAllConnection.Episode ep_copy = ep; //値をクロージャに取りこむ用
			episodeTransform.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener (delegate() {
				
				LinkManager.DoubleClickCheck(delegate(){
					// Clicks while scrolling are dropped and the double-click guard is reset;
					// otherwise OnClick receives the magazine id and this episode.
					if (!m_MainActivity.IsScrollMoving()) {
						view.OnClick.Invoke (view.magazineId, ep_copy);
					}
					else {
						LinkManager.ClearDoubleClickCheck();
					}
				});
				});

			// ポイントバッジ
			if (0 < ep.point) {
				var bdgPoint = new GameObject ("Badge");
				bdgPoint.isStatic = true;
				bdgPoint.transform.SetParent (episodeTransform.transform);
				var bdgPointImg = bdgPoint.AddComponent<Image> ();
				bdgPointImg.sprite = Resources.Load<Sprite> (m_IsTablet ? "res/bdg_point@3x~ipad" : "res/bdg_point@3x");
				bdgPointImg.SetNativeSize ();
				var rtrsBadge = bdgPoint.GetComponent<RectTransform> ();
				rtrsBadge.anchoredPosition = new Vector2 (185.0f, 40.0f);
				rtrsBadge.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
				rtrsBadge.sizeDelta = new Vector2 (120.0f, 120.0f);

				var obText = new GameObject ("Text");
				obText.isStatic = true;
				obText.transform.SetParent (bdgPoint.transform);
				var bdgPointText = obText.AddComponent<Text> ();
				bdgPointText.font = m_Font;
				bdgPointText.text = (string)(StringBufferTemporary.Sbt.small + ep.point + "p");
				bdgPointText.alignment = TextAnchor.MiddleCenter;
				bdgPointText.fontSize = 60;
				bdgPointText.fontStyle = FontStyle.Italic;
				RectTransform rttr = obText.GetComponent<RectTransform> ();
				rttr.anchoredPosition = new Vector2 (0.0f, 0.0f);
				// The 60-point text in a 300×100 box is drawn at half scale inside the 120×120
				// badge.
				rttr.localScale = new Vector3 (0.5f, 0.5f, 1.0f);
				rttr.sizeDelta = new Vector2 (300.0f, 100.0f);
			}
		}
	}

	#endregion
}
