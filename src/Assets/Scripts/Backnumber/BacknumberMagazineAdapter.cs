using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BacknumberMagazineAdapter
{
	private readonly float TabMenuHeight = 390;

	public class CellInfoViewData
	{
		public RectTransform scrollView;
		public RectTransform scrollContent;
		public List<GameObject> mObj;

		public UnityAction<StoreMagazineConnection.Magazine> OnClick;
	}

	public void setMagazines( List<StoreMagazineConnection.Magazine> magazines, ref CellInfoViewData view )
	{
		DestroyRawImages( view );

		var prefab = Resources.Load<GameObject>( "prefab/view_backnumber_magazine_cell" );
		float singleHeight = prefab.GetComponent<RectTransform>().sizeDelta.y * ( Util.isTablet() ? 1.1f : 1 );
		Vector2 cs = Constant.Static.RtrsCanvas.sizeDelta;
		Rect area = new Rect( new Vector2( 0, TabMenuHeight - cs.y + singleHeight ), cs );

		view.scrollContent.GetComponent<VisibleController>().Setup( area, ref view.scrollView, ( isActive, obj ) => {
			ViewCell cell = obj.GetComponent<ViewCell>();
			if ( cell != null )
				cell.ExecVisibleAction( isActive );
			else
				obj.SetActive( true );
		} );

		view.mObj = new List<GameObject>();

		var builder = new CellInfoBuilder( view );
		for ( int i = 0, max = magazines.Count ; i < max ; ++i ) {
			builder.add( magazines[ i ] );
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
	public void DestroyRawImages( CellInfoViewData view )
	{
		foreach (var handlers in view.scrollContent.GetComponentsInChildren<ViewCell>()) {
			handlers.DestroyRawImages();
		}
	}
	//--ViewCellに封じ込め
	//依存関係の解消
	private class CellInfoBuilder
	{
		public CellInfoViewData viewData;
		int numClms = 0;
		List<CellInfo> mCellInfos;
		List<StoreMagazineConnection.Magazine> mList;

		public CellInfoBuilder( CellInfoViewData view )
		{
			numClms = ( Util.isTablet() ? 4 : 3 );
			mCellInfos = new List<CellInfo>();
			mList = new List<StoreMagazineConnection.Magazine>();
			viewData = view;
			viewData.scrollContent.sizeDelta = new Vector2( 0, 0 );
		}

		public void NextRow()
		{
			if ( mList.Count > 0 ) {
				mCellInfos.Add( new ItemCellInfo( mList ) );
				mList = new List<StoreMagazineConnection.Magazine>();
			}
		}

		public void add( StoreMagazineConnection.Magazine magazine )
		{
			mList.Add( magazine );
			if (mList.Count == numClms) {
				NextRow();
			}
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

	private abstract class CellInfo
	{
		public abstract void apply( CellInfoViewData view );
	}

	private class ItemCellInfo : CellInfo
	{
		List<StoreMagazineConnection.Magazine> items;//誌面
		public GameObject prefabEmpty;//誌面単品のシーン（テーブル状に配置される表紙その物）
		public GameObject prefabCell;//表紙
		public ItemCellInfo( List<StoreMagazineConnection.Magazine> items )
		{
			this.items = items;
			prefabEmpty = Resources.Load<GameObject>("prefab/view_backnumber_magazines");
			prefabCell = Resources.Load<GameObject>("prefab/view_backnumber_magazine_cell");
		}

		public override void apply( CellInfoViewData view )
		{
			float xmax = 0;

			Vector2 LastItemXY = new Vector2( xmax, view.scrollContent.sizeDelta.y );
			Vector2 pos = new Vector2( 0, -LastItemXY.y );
			Vector2 size = prefabEmpty.GetComponent<RectTransform>().sizeDelta.Clone();
			if ( Util.isTablet() ) {
				size *= 2.0f;
			}
			LastItemXY.y += size.y + 0f;

			view.scrollContent.sizeDelta = LastItemXY;

			for ( int i = 0, max = items.Count ; i < max ; ++i ) {
				StoreMagazineConnection.Magazine item = items[ i ];
				RectTransform rtrs = PrefabUtil.Create<RectTransform>( prefabEmpty, view.scrollContent, false );
				view.mObj.Add( rtrs.gameObject );
				rtrs.gameObject.SetActive( true );
				rtrs.anchoredPosition = new Vector2( pos.x, pos.y );
				pos.x += size.x;
				if ( Util.isTablet() ) {
					rtrs.localScale = new Vector3( 2.0f, 2.0f, 1.0f );
					pos.x -= 105;
				}

				rtrs.GetComponent<ViewCell>().SetVisibleAction(isActive => {
				if (isActive)
				  {
					makeCell(rtrs, item, view);
				  }
				  else {
					rtrs.GetComponent<ViewCell>().DestroyRawImages();
					var visibleObj = rtrs.Find("view_backnumber_magazine_cell");
					if (visibleObj) {
						GameObject.DestroyImmediate(visibleObj.gameObject);
					}
					rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
				  }
				});
			}
		}

		public void makeCell(RectTransform rtrs, StoreMagazineConnection.Magazine item, CellInfoViewData view)
		{
			if ( !rtrs.Find( "view_backnumber_magazine_cell" ) ) {
				PrefabUtil.Create<RectTransform>( prefabCell, rtrs, false );
			}

			Transform carr = rtrs.Find( "view_backnumber_magazine_cell" );
			if ( !String.IsNullOrEmpty( item.ImageUrl ) ) {
				Transform anch = carr.Find( "thumbnail" );
				RawImage img = anch.GetComponent<RawImage>();
				rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load( ref img, item.ImageUrl, -1, -1, true, anch.GetComponent<RectTransform>().sizeDelta, 1.0f));
			}

			carr.FindChild( "title" ).GetComponent<Text>().text = StringUtil.getStoreViewString( item.Year, item.Issue, item.Type );

			// タブレット 文字サイズ調整
			if ( Util.isTablet() ) {
				carr.FindChild( "title" ).localScale = new Vector3( 0.25f, 0.25f, 1.0f );
				carr.FindChild( "title" ).GetComponent<Text>().fontSize = 101;
				Vector2 size = carr.FindChild( "title" ).GetComponent<RectTransform>().sizeDelta.Clone();
				size *= 2.0f;
				carr.FindChild( "title" ).GetComponent<RectTransform>().sizeDelta = size;
			}

			// バッジ処理
			Transform badgeColor = carr.FindChild( "thumbnail/badge/view_badge" );
			if ( Util.isTablet() ) {
				carr.FindChild( "thumbnail/badge" ).localScale = new Vector3( 0.65f, 0.65f, 1.0f );
				carr.FindChild( "thumbnail/badge" ).GetComponent<RectTransform>().anchoredPosition = new Vector2( -10, 0 + 10 );

				Vector2 size = carr.FindChild( "thumbnail/badge" ).GetComponent<RectTransform>().sizeDelta.Clone();
				size *= 2.0f;
			}
			switch ( item.Badge ) {
			case 1:
				badgeColor.FindChild( "payment" ).gameObject.SetActive( true );
				badgeColor.FindChild( "payment" ).FindChild( "Text" ).GetComponent<Text>().text = item.PaymentPoint + "p";
				break;
			case 2:
				badgeColor.FindChild( "free" ).gameObject.SetActive( true );
				break;
			case 3:
				badgeColor.FindChild( "buy" ).gameObject.SetActive( true );
				break;
			}


			rtrs.GetComponent<Button>().onClick.AddListener(() => {
				LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() => {
					ScrollRectExt sr = view.scrollView.GetComponent<ScrollRectExt>();
					if ( sr != null && sr.IsEnableClick() ) {
						CALLEVEL.GAManager.instance.sendEvent("004_backnumber_zasshi_go", "zassi", item.Id );
						view.OnClick.Invoke( item );
					} else {
						LinkManager.ClearDoubleClickCheck();
					}
				}));
			});
		}
	}
}
