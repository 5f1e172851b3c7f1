using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;

public class BacknumberTitleAdapter
{

	private readonly float TabMenuHeight = 390;

	public class CellInfoViewData
	{
		public RectTransform scrollView;
		public RectTransform scrollContent;
		public List<GameObject> mObj;

		public UnityAction<StoreTitleConnection.Title> OnClick;
	}

	public void setTitlesKana(List<StoreTitleConnection.Title> titles, ref CellInfoViewData view, bool _HasIndex)
	{
		DestroyRawImages( view );

		Vector2 cs = Constant.Static.RtrsCanvas.sizeDelta;
		Rect area = new Rect( new Vector2( 0, TabMenuHeight - cs.y ), cs );

		view.scrollContent.GetComponent<VisibleController>().Setup( area, ref view.scrollView, ( isActive, obj ) => {
			ViewCell cell = obj.GetComponent<ViewCell>();
			if ( cell != null )
				cell.ExecVisibleAction( isActive );
			else
				obj.SetActive( true );
		} );

		view.mObj = new List<GameObject>();

		var builder = new CellInfoBuilder( view );

		for ( int i = 0, max = titles.Count ; i < max ; ++i ) {
			titles[i].EndOfSound = false;
		}

		if ( _HasIndex ) {
			bool needTerm = false;

			for ( int i = 0, max = titles.Count - 1 ; i < max ; ++i ) {
				if ( titles[ i ].NameHead != titles[ i + 1 ].NameHead ) {
					titles[ i ].EndOfSound = true;
					needTerm = true;
				} else {
					needTerm = false;
				}
			}

			int lastIndex = titles.Count - 1;
			if ( !needTerm && lastIndex >= 0 )
				titles[ lastIndex ].EndOfSound = true;

			string indexWord = string.Empty;
			for ( int i = 0, max = titles.Count ; i < max ; ++i ) {
				if (( i == 0 || indexWord != titles[i].NameHead ) )
				{
					indexWord = titles[i].NameHead;
					var separator = new ListSeparator();
					builder.add( separator, indexWord );
				}
				builder.add(titles[i]);
			}
		} else {
			for ( int i = 0, max = titles.Count ; i < max ; ++i ) {
				builder.add(titles[i]);
			}
		}

		builder.apply();

		// インデックスの座標配列更新
		if ( _HasIndex ) {
			float lastPos = 0.0f;
			for ( int i = 0, max = BacknumberActivity.m_Charactors_JP.Length ; i < max ; ++i ) {
				float val = BacknumberActivity.m_IndexPositions[ i ];
				if ( float.IsNaN( val ) ) {
					BacknumberActivity.m_IndexPositions[ i ] = lastPos;
					continue;
				}
				lastPos = val;
			}
		}
	}

	public void setTitlesRecommend(List<StoreTitleConnection.Title> titles, ref CellInfoViewData view,
		int SubcaptionDisplay, string SubcaptionName)
	{
		DestroyRawImages( view );

		Vector2 cs = Constant.Static.RtrsCanvas.sizeDelta;
		Rect area = new Rect( new Vector2( 0, TabMenuHeight - cs.y ), cs );

		view.scrollContent.GetComponent<VisibleController>().Setup( area, ref view.scrollView, ( isActive, obj ) => {
			ViewCell cell = obj.GetComponent<ViewCell>();
			if ( cell != null )
				cell.ExecVisibleAction( isActive );
			else
				obj.SetActive( true );
		} );

		view.mObj = new List<GameObject>();

		var builder = new CellInfoBuilder( view );

		if ( SubcaptionDisplay == 1 ) {
			var cap = PrefabUtil.Create("prefab/SubCaptionPanel", view.scrollContent, false);
			cap.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			cap.name = "SubCaptionText";
			cap.FindChild("Text").GetComponent<Text>().text = SubcaptionName;
			cap.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			view.scrollContent.sizeDelta = new Vector2( view.scrollContent.sizeDelta.x, cap.GetComponent<RectTransform>().sizeDelta.y );
		}

		for ( int i = 0, max = titles.Count ; i < max ; ++i ) {
			titles[i].EndOfSound = false;
			builder.add(titles[i]);
		}

		builder.apply();
	}

	//terminate が状態遷移上うまく動かないので、必要になったら適切に追加
	public void Close(CellInfoViewData view)
	{
		for( int i = 0, max = view.mObj.Count; i < max; ++i ) {
			GameObject.Destroy( view.mObj[i] );
		}
		view.mObj.Clear();
		view.mObj = null;
	}

	//依存関係の解消
	//--ViewCellに封じ込め
	public void DestroyRawImages(CellInfoViewData view)
	{
		foreach (var handlers in view.scrollContent.GetComponentsInChildren<ViewCell>()) {
			handlers.DestroyRawImages();
		}
	}
	//--ViewCellに封じ込め
	//依存関係の解消
	public class ItemBase
	{

	}

	public class ListSeparator : ItemBase
	{

	}


	private class CellInfoBuilder
	{
		public CellInfoViewData viewData;
		int numClms = 0;
		List<CellInfo> mCellInfos;
		List<ItemBase> mList;

		public CellInfoBuilder( CellInfoViewData view )
		{
			numClms = ( Util.isTablet() ? 2 : 1 );
			mCellInfos = new List<CellInfo>();
			mList = new List<ItemBase>();
			viewData = view;
			viewData.scrollContent.sizeDelta = new Vector2( 0, 0 );
		}

		void NextRowItemCellInfo()
		{
			if ( mList.Count > 0 ) {
				mCellInfos.Add( new ItemCellInfo( mList ) );
				mList = new List<ItemBase>();
			}
		}

		void NextRowItemListSeparator( string indexWord )
		{
			if ( mList.Count > 0 ) {
				mCellInfos.Add( new ItemListSeparator( indexWord ) );
				mList = new List<ItemBase>();
			}
		}

		public void add(StoreTitleConnection.Title item)
		{
			mList.Add( item );
			if (mList.Count == numClms || item.EndOfSound)
			{
				NextRowItemCellInfo();
			}
		}

		public void add( ListSeparator item, string indexWord )
		{
			mList.Add( item );
			NextRowItemListSeparator( indexWord );
		}

		public void apply()
		{
			if ( mList.Count > 0 ) {
				mCellInfos.Add( new ItemCellInfo( mList ) );
			}
			for ( int i = 0, max = mCellInfos.Count ; i < max ; ++i ) {
				mCellInfos[ i ].apply( viewData );
			}
		}
	}

	private class CellInfo
	{
		public CellInfo() { }
		public CellInfo( List<ItemBase> items ) { }
		public virtual void apply( CellInfoViewData view ) { }
	}

	private class ItemCellInfo : CellInfo
	{
		List<ItemBase> items;
		public GameObject prefabEmpty;//view_backnumber_titles
		public GameObject prefabCell;//view_backnumber_title_cell
		public ItemCellInfo( List<ItemBase> items )
		{
			this.items = items;
			prefabEmpty = Resources.Load<GameObject>("prefab/view_backnumber_titles");
			prefabCell = Resources.Load<GameObject>("prefab/view_backnumber_title_cell");
		}

		public override void apply( CellInfoViewData view )
		{
			float xmax = 0;

			Vector2 LastItemXY = new Vector2( xmax, view.scrollContent.sizeDelta.y );
			Vector2 pos = new Vector2( 0, -LastItemXY.y );
			Vector2 size = prefabEmpty.GetComponent<RectTransform>().sizeDelta.Clone();
			if ( Util.isTablet() ) {
				size *= 1.1375f;
			}
			LastItemXY.y += size.y + 0f;

			view.scrollContent.sizeDelta = LastItemXY;

			for ( int i = 0, max = items.Count ; i < max ; ++i ) {
				ItemBase item = items[ i ];

				RectTransform rtrs = PrefabUtil.Create<RectTransform>( prefabEmpty, view.scrollContent, false );
				view.mObj.Add( rtrs.gameObject );
				rtrs.gameObject.SetActive( true );
				if ( Util.isTablet() ) {
					rtrs.anchoredPosition = new Vector2( pos.x + 40, pos.y );
					rtrs.localScale = new Vector3( 1.1375f, 1.1375f, 1.0f );
					pos.x += 50;
				} else {
					rtrs.anchoredPosition = new Vector2( pos.x, pos.y );
				}
				pos.x += size.x;

				rtrs.GetComponent<ViewCell>().SetVisibleAction(isActive => {
				if (isActive)
				  {
					StoreTitleConnection.Title title = item as StoreTitleConnection.Title;
					if ( title != null ) {
						makeCell(rtrs, title, view);
					}
				  }
				  else {
					rtrs.GetComponent<ViewCell>().DestroyRawImages();
					var visibleObj = rtrs.Find("view_backnumber_title_cell");
					if (visibleObj) {
						GameObject.DestroyImmediate(visibleObj.gameObject);
					}
					rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
				  }
				});
			}
		}

		public void makeCell(RectTransform rtrs, StoreTitleConnection.Title item, CellInfoViewData view)
		{
			if ( !rtrs.FindChild( "view_backnumber_title_cell" ) ) {
				PrefabUtil.Create<RectTransform>( prefabCell, rtrs, false );
			}

			Transform carr = rtrs.FindChild( "view_backnumber_title_cell" );
			Transform intent = carr.FindChild( "intent" );
			if ( !String.IsNullOrEmpty( item.ImageUrl ) ) {
				Transform anch = intent.FindChild( "thumbnail" );
				RawImage img = anch.GetComponent<RawImage>();
				rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load( ref img, item.ImageUrl, -1, -1, true, anch.GetComponent<RectTransform>().sizeDelta, 1.0f));
			}

			intent.FindChild( "title" ).GetComponent<Text>().text = item.Name;
			intent.FindChild( "author" ).GetComponent<Text>().text = item.Author;
			intent.FindChild( "description" ).GetComponent<Text>().text = item.RegistedEpisodeNumber + "話分配信！";
			if ( item.FreeEpisodeNumber > 0 ) {
				intent.FindChild( "episode" ).GetComponentInChildren<Text>().text = "無料" + item.FreeEpisodeNumber + "話あり";
				intent.FindChild( "episode" ).gameObject.SetActive( true );
			}

			rtrs.GetComponent<Button>().onClick.AddListener(() => {
				LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() => {
					ScrollRectExt sr = view.scrollView.GetComponent<ScrollRectExt>();
					if (sr != null && sr.IsEnableClick()) {
						CALLEVEL.GAManager.instance.sendEvent( "004_backnumber_sakuhin_sakuhin", "sakuhin", item.Id );
						view.OnClick.Invoke( item );
					} else {
						LinkManager.ClearDoubleClickCheck();
					}
				}));
			});
		}
	}

	private class ItemListSeparator : CellInfo
	{
		public GameObject _Prefab;
		public string _IndexWord;

		public ItemListSeparator( string indexWord )
		{
			_IndexWord = indexWord;
			_Prefab = Resources.Load<GameObject>("prefab/ListSeparator");
		}

		public override void apply( CellInfoViewData view )
		{
			Vector2 pos = new Vector2( 0, view.scrollContent.sizeDelta.y );
			var basis = new Vector2( 0, -pos.y );
			var obj = PrefabUtil.Create( "prefab/ListSeparator", view.scrollContent, false );
			obj.GetComponent<RectTransform>().anchoredPosition = basis;
			obj.name = "ListSeparator";
			obj.FindChild( "square/Text" ).GetComponent<Text>().text = _IndexWord;
			float height = obj.GetComponent<RectTransform>().sizeDelta.y;
			view.scrollContent.sizeDelta = new Vector2( view.scrollContent.sizeDelta.x, view.scrollContent.sizeDelta.y + height );

			BacknumberActivity.m_IndexPositions[ Array.IndexOf( BacknumberActivity.m_Charactors_JP, _IndexWord ) ] = -basis.y;
		}
	}
}
