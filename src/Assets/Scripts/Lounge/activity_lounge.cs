/*
 * Runs a two-tab screen. The event tab shows lists fetched from the "lounge" endpoint in pages of
 * 20, cached per category. The community tab hands its view to a Community component. Awake builds
 * the top toggles and the four category tabs, and every button sends an integer id into
 * PushButton, which starts the matching coroutine through ProcessCoroutine. Tapping an event row
 * asks "lounge/event" for a flow value, which leads either to an embedded WebViewObject, to
 * another activity, or to a confirm dialog for spending or buying points. m_WebViewLoadStarted
 * blocks all button ids while a page is loading, and thumbnail texture handles are kept so they
 * can be freed when the list is rebuilt or the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CALLEVEL;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using ProceduralImage = UnityEngine.UI.ProceduralImage;

public class Lounge : MonoBehaviour
{
	/// <summary>
	/// Vertical distance between list rows in phone units. On tablets it is multiplied by
	/// m_TabletScale, so 225 × 1.3538462 gives about 304.6 per row.
	/// </summary>
	const float m_Stride = 225f;
	const float m_TabletScale = 1.3538462f;

	/// <summary>
	/// Holds the coroutine most recently started through ProcessCoroutine. InvalidCoroutine sets it
	/// back to null.
	/// </summary>
	IEnumerator m_ProcessCoroutine = null;
	/// <summary>
	/// Kept so HideWeb can stop the loop that refreshes the back and forward buttons.
	/// </summary>
	IEnumerator m_UpdateWebViewCoroutine = null;
	/// <summary>
	/// Set when ShowWebView begins and cleared when the page is shown or the load times out. While
	/// it is true, PushButton ignores every id.
	/// </summary>
	bool m_WebViewLoadStarted = false;
	/// <summary>
	/// Set by ReloadUpdatePoint when the object is inactive. OnEnable reads it and clears it.
	/// </summary>
	private bool m_UpdatePoint = false;

	bool isTablet = false;

	/// <summary>
	/// Index 0 is the white event icon, 1 the grey event icon, 2 the white community icon and 3 the
	/// grey community icon. The selected top tab gets the white one.
	/// </summary>
	Sprite[] m_Icons = new Sprite[4];
	/// <summary>
	/// Images whose sprite and texture OnDestroy unloads explicitly, then sets the sprite to null.
	/// </summary>
	List<Image> m_ReleaseImages = new List<Image>();
	/// <summary>
	/// One handle from TextureManager.Load for each thumbnail drawn by SetupList. DestroyRawImages
	/// unloads them all and empties the list.
	/// </summary>
	List<ulong> m_ReleaseHandles = new List<ulong>();

	/// <summary>
	/// One list row as read from the "lounge" response. IsNew and IsOld pick the row styling, and
	/// Badge and PriviligePoint pick the badge sprite and point label.
	/// </summary>
	class EventData
	{
		public int Id;
		public int IsAvailable;
		public string Url;
		public string ThumbnailImageUrl;
		public string CategoryName;
		public string Name;
		public string Desc;
		public string StartTime;
		public string FinishTime;
		public int Badge;
		public int Point;
		public int PriviligePoint;
		public int IsNew;
		public int IsOld;
	}

	/// <summary>
	/// Only index 1, the category tab strip, is ever created here.
	/// </summary>
	Tab[] m_Tabs = new Tab[2];
	/// <summary>
	/// One cache per category, 0 to 3, which SetupList appends to page by page. A row button id of
	/// 100 + i refers to element i of the list for m_SelectedCategory, so the cache must not be
	/// reordered once its rows are drawn.
	/// </summary>
	List<EventData>[] m_EventDatas = new List<EventData>[4];

	/// <summary>
	/// 1 means the event tab is selected and 2 means the community tab.
	/// </summary>
	int m_SelectedTopTab = 1;
	/// <summary>
	/// The category whose rows are currently drawn, or -1. Callers set it to -1 before SetupList so
	/// that SetupList rebuilds instead of taking its early exit.
	/// </summary>
	int m_SelectedCategory = -1;
	/// <summary>
	/// Total item counts per category as reported by the server, stored on the first fetch. A zero
	/// here makes SetupList drop that category's cache and fetch it again from offset 0.
	/// </summary>
	int[] m_CategoryItemCounts = new int[4];

	Color m_RedColor = new Color(230.0f / 255.0f, 0.0f, 18.0f / 255.0f, 1.0f);
	Color m_OrangeColor = new Color(252.0f / 255.0f, 98.0f / 255.0f, 9.0f / 255.0f, 1.0f);

	/// <summary>
	/// Loads the icons, creates the two top toggles (ids 1 and 2) and the category tabs (which call
	/// PushButton 3 to 6), and allocates the four caches. The caches must exist before any
	/// PushButton or SetupList path clears or indexes them.
	/// </summary>
	public void Awake()
	{
		this.isTablet = Util.isTablet();

		m_Icons[0] = Resources.Load<Sprite>( "res/icon_event_white@3x" );
		m_Icons[1] = Resources.Load<Sprite>( "res/icon_event_glay@3x" );
		m_Icons[2] = Resources.Load<Sprite>( "res/icon_commu_white@3x" );
		m_Icons[3] = Resources.Load<Sprite>( "res/icon_commu_glay@3x" );

		var _TopTabPanel = transform.Find( "TopTabPanel" );
		var _EventButtonTransform = PrefabUtil.Create( "prefab/LoungeEventToggle", _TopTabPanel, false );
		var _CommunityButtonTransform = PrefabUtil.Create( "prefab/LoungeCommunityToggle", _TopTabPanel, false );

		// On tablets both toggle frames are widened and shifted 15 units in opposite directions.
		if (isTablet)
		{
			RectTransform rt;

			rt = _EventButtonTransform.Find("Frame").GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(1275f, rt.sizeDelta.y);
			rt.anchoredPosition = new Vector2(15.0f, 0f);

			rt = _CommunityButtonTransform.Find("Frame").GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(1275f, rt.sizeDelta.y);
			rt.anchoredPosition = new Vector2(-15.0f, 0f);
		}

		AddButtonEvent(_EventButtonTransform.GetComponent<Button>(), 1, true);
		AddButtonEvent(_CommunityButtonTransform.GetComponent<Button>(), 2, true);

		_EventButtonTransform.Find("Icon").GetComponent<Image>().sprite = m_Icons[0];
		_CommunityButtonTransform.Find("Icon").GetComponent<Image>().sprite = m_Icons[3];

		_EventButtonTransform.Find("Frame").GetComponent<Image>().color = m_RedColor;
		_CommunityButtonTransform.Find("Frame").GetComponent<Image>().color = m_RedColor;


		// Tabs 1 to 4 send PushButton ids 3 to 6, which load categories 0 to 3. SetupList later
		// replaces these labels with category names from the server.
		m_Tabs[1] = new Tab( transform.Find("CategoryTabPanel"), "prefab/view_tab1" );

		m_Tabs[1].AddTab( 1, "すべて", () => { SendGoogleAnalyticsButtonEvent(3); PushButton(3); } );
		m_Tabs[1].AddTab( 2, "ギャラリー", () => { SendGoogleAnalyticsButtonEvent(4); PushButton(4); } );
		m_Tabs[1].AddTab( 3, "目次コメント", () => { SendGoogleAnalyticsButtonEvent(5); PushButton(5); } );
		m_Tabs[1].AddTab( 4, "その他", () => { SendGoogleAnalyticsButtonEvent(6); PushButton(6); } );

		m_Tabs[1].SetActive( 1 );

		Color cActive = new Color(230.0f / 255.0f, 0.0f, 18.0f / 255.0f);
		Color cNonActive = Color.white;


		m_Tabs[1].SetColors(1, cActive, cNonActive);
		m_Tabs[1].SetColors(2, cActive, cNonActive);
		m_Tabs[1].SetColors(3, cActive, cNonActive);
		m_Tabs[1].SetColors(4, cActive, cNonActive);


		m_Tabs[1].SetTextAlignment( 1, TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow );
		m_Tabs[1].SetTextAlignment( 2, TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow);
		m_Tabs[1].SetTextAlignment( 2, TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow );
		m_Tabs[1].SetTextAlignment( 3, TextAnchor.MiddleCenter, HorizontalWrapMode.Overflow );
	
		m_Tabs[1].SetTextPositions( 1, new Vector2(0, -6), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(300, 120) );
		m_Tabs[1].SetTextPositions( 2, new Vector2(0, -6), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(300, 120) );
		m_Tabs[1].SetTextPositions( 3, new Vector2(0, -6), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(300, 120) );
		m_Tabs[1].SetTextPositions( 4, new Vector2(0, -6), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(300, 120) );
	
		m_Tabs[1].SetTintTransition( 1, Selectable.Transition.None );
		m_Tabs[1].SetTintTransition( 2, Selectable.Transition.None );
		m_Tabs[1].SetTintTransition( 3, Selectable.Transition.None );
		m_Tabs[1].SetTintTransition( 4, Selectable.Transition.None );

		for( var i = 0; i < 4; i++)
		{
			m_EventDatas[i] = new List<EventData>();
		}
		GaltaZa.instance.SetPointPanel(gameObject, true);
	}

	/// <summary>
	/// Coroutines cannot be started on an inactive GameObject, so a point refresh requested while
	/// inactive is started here instead. UpdatePoint is called without isUpdate, so it only redraws
	/// the stored point value.
	/// </summary>
	void OnEnable()
	{
		if( m_UpdatePoint == true ) { 
			//If Changed Point
			m_UpdatePoint = false;
			StartCoroutine(UpdatePoint());
		}
	}

	/// <summary>
	/// Unloads each tracked sprite's texture and the sprite itself, then frees the thumbnail
	/// handles.
	/// </summary>
	void OnDestroy()
	{
		for( var i = 0; i < m_ReleaseImages.Count; i++ )
		{
			Resources.UnloadAsset( m_ReleaseImages[i].sprite.texture );
			Resources.UnloadAsset( m_ReleaseImages[i].sprite );

			m_ReleaseImages[i].sprite = null;
		}

		m_ReleaseImages.Clear();

		DestroyRawImages();
	}

	/// <summary>
	/// Passes pause and resume on to the web view, if one is attached.
	/// </summary>
	void OnApplicationPause( bool isPause )
	{
		var wvo = transform.Find<WebViewObject>( "WebViewPage/WebViewObject" );
		if( wvo ) { wvo.SetApplicationPause( isPause ); }
	}

	void DestroyRawImages()
	{
		for( var i = 0; i < m_ReleaseHandles.Count; i++ )
		{
			TextureManager.Unload( m_ReleaseHandles[i], true );
		}
		m_ReleaseHandles.Clear();
	}

	/// <summary>
	/// If the object is active, the refresh starts now. Otherwise it is deferred to OnEnable
	/// through m_UpdatePoint, and the isUpdate argument is not carried over.
	/// </summary>
	public void ReloadUpdatePoint(bool isUpdate = false)
	{
		if(gameObject.activeSelf == true ) { 
			StartCoroutine(UpdatePoint(isUpdate));
		}
		else {
			m_UpdatePoint = true;	
		}
	}

	/// <summary>
	/// Redraws the point label, then picks the top tab. An event_id link gives 1, a community_id
	/// link gives 2, and otherwise the current scene LOUNGE_COMMUNITY gives 2 and any other scene
	/// gives 1.
	/// </summary>
	public void Open()
	{
		ProcessCoroutine ( UpdatePoint() );

		int id = -1;

		if( LinkManager.instance.hasParam( "event_id" ) ) { id = 1; }
		else if( LinkManager.instance.hasParam( "community_id" ) ) { id = 2; }
		else
		{
			var scene = LinkManager.instance.getNowScene();
			if( scene == LinkManager.Scene.LOUNGE_COMMUNITY ) { id = 2; }
			else                                              { id = 1; }
		}

		if( id >= 0 ) { PushButton( id ); CheckTutorial(); }
	}

	/// <summary>
	/// Shows the first-lounge tutorial only once. The viewed flag is saved before the tutorial is
	/// shown, and the check is skipped while the comment scene is current.
	/// </summary>
	public void CheckTutorial()
	{
		bool is_tutorial = UserManager.getLoungeTutorialViewed();

		if ( LinkManager.instance.getNowScene() != LinkManager.Scene.LOUNGE_COMMENT &&
			!is_tutorial )
		{
			UserManager.setLoungeTutorialViewed(true);
			PrefabUtil.Create<TutorialManagerEx>( "prefab/activity_tutorial_ex", Constant.Static.RtrsCanvasTop, false );
			TutorialManagerEx.Instance.Show( TutorialManagerEx.TutorialType.FIRST_LOUNGE );
		}
	}

	/// <summary>
	/// Records the coroutine and starts it. When a caller starts several in a row, as
	/// ShowEventAndUpdate does, all of them run and only the last is kept here.
	/// </summary>
	Coroutine ProcessCoroutine( IEnumerator _Coroutine )
	{
		m_ProcessCoroutine = _Coroutine;
		return StartCoroutine( m_ProcessCoroutine ); 
	}

	/// <summary>
	/// Called on every path out of the list, event, point and web view coroutines, so that the
	/// modal loading sign is hidden on errors too.
	/// </summary>
	void InvalidCoroutine()
	{
		m_ProcessCoroutine = null;
		ModalLoadingSign.Hide( true );
	}

	/// <summary>
	/// Does nothing when the OS version is above 15. Otherwise it destroys every list row and
	/// thumbnail and forces a GC and an asset unload, which is why HideWeb rebuilds the list on
	/// those same versions. int.Parse throws if the version string is not an integer.
	/// </summary>
	void DeleteScrollItem()
	{
		if (int.Parse(Util.getOSVersion(true)) > 15)
		{
			return;
		}

		var content = transform.Find("Container/ScrollView/Content");
		if (content != null)
		{
			foreach (Transform transform in content)
			{
				Destroy(transform.gameObject);
			}
			DestroyRawImages();
		}
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Runs disDialog('msg') in the page. msg is placed between single quotes as it is, so it must
	/// not contain a quote or a backslash.
	/// </summary>
	public void ShowWebviewDialog(string msg)
	{
		var webViewObject = transform.Find<WebViewObject>("WebViewPage/WebViewObject");
		StringBufferTemporary.Sbt sb = StringBufferTemporary.Sbt.large + "disDialog(" + "'" + msg + "'" + ")";

		webViewObject.EvaluateJS( sb );
	}

	/// <summary>
	/// Frees list memory, blocks buttons, shows the modal sign, then loads _Url into the native
	/// view below the header. The page is only revealed once loading finishes within the timeout.
	/// </summary>
	IEnumerator ShowWebView( string _Url, int _EventID=0 )
	{
		DeleteScrollItem();

		LinkManager.instance.SetEnableExternalControlBackKey( true );

		m_WebViewLoadStarted = true;

		ModalLoadingSign.Show( true, 100 );

		var _WebViewGameObject = transform.Find( "WebViewPage/WebViewObject" );
		var _WebViewObject = _WebViewGameObject.GetComponent<WebViewObject>();
		// The component is created on first use and reused after that. HideWeb destroys it, so the
		// next call builds a new one.
		if( _WebViewObject == null )
		{
			_WebViewObject = _WebViewGameObject.gameObject.AddComponent<WebViewObject>();

			_WebViewObject.Init(
				(msg)=>
				{
					// When the device is offline, the page is first asked to show the
					// "DownLoadFailure" dialog. Every message is then passed to
					// WebviewMessageManager together with the event id.
					switch (Application.internetReachability)
					{
					case NetworkReachability.NotReachable:
						ShowWebviewDialog("DownLoadFailure");
						break;

					// WIFI
					case NetworkReachability.ReachableViaLocalAreaNetwork:
						break;

					case NetworkReachability.ReachableViaCarrierDataNetwork:
						break;
					}

					StartCoroutine( WebviewMessageManager.MessageCommandAllocation(msg, _EventID) );
				},
				false,	// HttpError
				true	// Webview
			);

			// 一旦中央位置に配置 後へ移動
			_WebViewObject.SetCenterPositionWithScale( Vector2.zero, Vector2.zero );
		}

		_WebViewObject.SetVisibility( false );

		var _Header = transform.Find( "WebViewPage/Header" ).gameObject;
		var _Footer = transform.Find( "WebViewPage/Footer" ).gameObject;
		// The header's height includes any downward offset, because its anchored y is subtracted
		// from its size.
		float _HeaderHeight = _Header.GetComponent<RectTransform>().sizeDelta.y - _Header.GetComponent<RectTransform>().anchoredPosition.y;
		float _FooterHeight = _Footer.GetComponent<RectTransform>().sizeDelta.y;

		float _ViewHeight = Screen.height - _HeaderHeight - _FooterHeight;
		float _ScreenHeight = Screen.height;
		// Converts canvas units to pixels against a reference width of 1080, or 2592 on tablets.
		// For example, a 1440-pixel-wide phone gives 1.333, so a 200-unit header becomes about
		// 266.7 pixels.
		float _Scale = Screen.width / (isTablet ? 2592f : 1080f);

		_HeaderHeight *= _Scale;
		_FooterHeight *= _Scale;
		// Recomputed from the scaled heights, so the value computed above is not used.
		_ViewHeight = _ScreenHeight - _HeaderHeight - _FooterHeight;

		// Places the native view directly below the header, full width, filling the space between
		// header and footer.
		_WebViewObject.SetCenterPositionWithScale( new Vector2(0, _HeaderHeight), new Vector2(Screen.width, _ViewHeight) );

		if (int.Parse(Util.getOSVersion(true)) >= 19)
		{
			_WebViewObject.SetHardwareAccelerated(true);
		}

		_WebViewObject.SetVisibility(false);
		_WebViewObject.LoadURL( _Url );

		// Waits a fixed half second before polling for the load to finish.
		yield return new WaitForSeconds( 0.5f );

		// Waits up to 20 seconds. If m_TimeoutSeconds has reached zero or less, the page is never
		// shown and the buttons are unblocked.
		var _WaitForWebViewLoad = new WaitForWebViewLoad( _WebViewObject, 20.0f );
		yield return _WaitForWebViewLoad;

		ModalLoadingSign.Hide( true );

		if( _WaitForWebViewLoad.m_TimeoutSeconds <= 0.0f )
		{
				m_WebViewLoadStarted = false;
				LinkManager.instance.SetEnableExternalControlBackKey( false );
			InvalidCoroutine();
			yield break;
		}

		// Once loaded, the list is hidden and the page is revealed.
		var _ScrollView = transform.Find( "Container/ScrollView" );
		_ScrollView.gameObject.SetActive( false );

		transform.Find( "WebViewPage" ).gameObject.SetActive( true );
		transform.Find( "WebViewPage/CaptionText" ).GetComponent<Text>().color = Color.white;

		_WebViewObject.SetVisibility( true );

		// The back key now closes the page through BackKeyCallbackWeb.
		GaltaZa.instance.RegisterBackKeyCallback( BackKeyCallbackWeb, 0, true );

		m_UpdateWebViewCoroutine = UpdateWebViewButtons();
		StartCoroutine( m_UpdateWebViewCoroutine );

		// m_WebViewLoadStarted is cleared last, so taps stay blocked until the page is visible.
		InvalidCoroutine();

			m_WebViewLoadStarted = false;

		yield break;
	}

	/// <summary>
	/// Undoes ShowWebView: hides and destroys the web view component, stops the button loop,
	/// unregisters the back key and shows the list again.
	/// </summary>
	public void HideWeb()
	{
		Transform webview = transform.Find("WebViewPage/WebViewObject");
		if (webview == null)
		{
			return;
		}
		var _WebViewObject = webview.GetComponent<WebViewObject>();
		if( _WebViewObject != null )
		{
			_WebViewObject.SetVisibility( false );
			_WebViewObject.SetHardwareAccelerated(false);
			Destroy( _WebViewObject );
		}

		transform.Find( "WebViewPage" ).gameObject.SetActive( false );

		if( m_UpdateWebViewCoroutine != null )
		{
			StopCoroutine( m_UpdateWebViewCoroutine );
			m_UpdateWebViewCoroutine = null;
		}

		GaltaZa.instance.RemoveBackKeyCallback( BackKeyCallbackWeb, 0, true );
		LinkManager.instance.SetEnableExternalControlBackKey( false );

		var _ScrollView = transform.Find( "Container/ScrollView" );
		_ScrollView.gameObject.SetActive( true );

		// Rows were destroyed by DeleteScrollItem on these versions, so the list is rebuilt.
		// Setting m_SelectedCategory to -1 first stops SetupList from taking its early exit.
		if (int.Parse(Util.getOSVersion(true)) <= 15)
		{
			int iSelect = m_SelectedCategory;
			m_SelectedCategory = -1;
			ProcessCoroutine(SetupList(iSelect));
		}
	}

	/// <summary>
	/// Back-key entry point. DoubleClickCheck wraps the actual close.
	/// </summary>
	void BackKeyCallbackWeb( int _UserData )
	{
		LinkManager.DoubleClickCheck(
			()=>
			{
				BackKeyCallbackWeb();
			}
		);
	}

	void BackKeyCallbackWeb()
	{
		// If there is no LinkManager instance, the back key closes the page by default.
		bool _IsEnableBackKey = true;
		if( LinkManager.instance != null ) 
		{
			_IsEnableBackKey = LinkManager.instance.IsEnableBackKey( false );
		}

		if( _IsEnableBackKey )
		{
			HideWeb();
		}
	}

	/// <summary>
	/// Only acts while the page is active, and only if the view can go back.
	/// </summary>
	void GoBackWebView()
	{
		var _Page = transform.Find( "WebViewPage" );

		if( !_Page.gameObject.activeSelf ) { return; }

		var _WebViewObject = _Page.Find<WebViewObject>( "WebViewObject" );
		if( _WebViewObject.CanGoBack() ) { _WebViewObject.GoBack(); }
	}

	void GoForwardWebView()
	{
		var _Page = transform.Find( "WebViewPage" );

		if( !_Page.gameObject.activeSelf ) { return; }

		var _WebViewObject = _Page.Find<WebViewObject>( "WebViewObject" );
		if( _WebViewObject.CanGoForward() ) { _WebViewObject.GoForward(); }
	}

	/// <summary>
	/// Runs until HideWeb stops it, checking every 0.5 seconds. If the component is not there yet,
	/// it simply waits for the next check.
	/// </summary>
	IEnumerator UpdateWebViewButtons()
	{
		while( true )
		{
			var _WebViewPage = transform.Find( "WebViewPage" );
			var _WebViewObject = _WebViewPage.Find<WebViewObject>( "WebViewObject" );
			if( _WebViewObject == null ) { yield return new WaitForSeconds( 0.5f ); continue; }
			var _BackButton = _WebViewPage.Find( "Footer/BackButton" );
			var _ForwardButton = _WebViewPage.Find( "Footer/ForwardButton" );

			_BackButton.GetComponent<RectTransform>().anchoredPosition = isTablet ? new Vector2(-300.0f, 0.0f) : new Vector2(-150.0f, 0.0f);
			_ForwardButton.GetComponent<RectTransform>().anchoredPosition = isTablet ? new Vector2(300.0f, 0.0f) : new Vector2(150.0f, 0.0f);

			// Both buttons use the same pair of sprites: the first sprite with the button enabled,
			// or the "2" sprite with it disabled.
			if( _WebViewObject.CanGoBack() )
			{
				_BackButton.GetComponent<Image>().sprite = Resources.Load<Sprite>( "res/btn_arrowright@3x" );
				_BackButton.GetComponent<Button>().interactable = true;
			}
			else
			{
				_BackButton.GetComponent<Image>().sprite = Resources.Load<Sprite>( "res/btn_arrowright2@3x" );
				_BackButton.GetComponent<Button>().interactable = false;
			}

			if( _WebViewObject.CanGoForward() )
			{
				_ForwardButton.GetComponent<Image>().sprite = Resources.Load<Sprite>( "res/btn_arrowright@3x" );
				_ForwardButton.GetComponent<Button>().interactable = true;
			}
			else
			{
				_ForwardButton.GetComponent<Image>().sprite = Resources.Load<Sprite>( "res/btn_arrowright2@3x" );
				_ForwardButton.GetComponent<Button>().interactable = false;
			}

			yield return new WaitForSeconds( 0.5f ); 
		}
	}

	/// <summary>
	/// Routes a button through DoubleClickCheck. Ids below 100 always go through. Row ids (100 and
	/// up) only act when the scroll view reports IsEnableClick, and otherwise the double-click
	/// guard is cleared so that a later tap is not swallowed.
	/// </summary>
	void AddButtonEvent( Button _Button, int _Id, bool _SendGA )
	{
		_Button.onClick.AddListener( ()=>{ 

			LinkManager.DoubleClickCheck(
				()=>
				{
					var scroll = transform.Find<ScrollRectExt>("Container/ScrollView");

					// コンテンツリストをクリックした後すぐにボタンを押すと
					// 遷移に失敗してしまう為
					// コンテンツリスト(scroll.IsEnableClick())をクリックした場合は、
					// その遷移が終了するまで他の動作をさせない。
					if (_Id < 100 || (scroll != null && scroll.IsEnableClick() == true))
					{
						if( _SendGA ) { SendGoogleAnalyticsButtonEvent( _Id ); }

						PushButton( _Id );
					}
					else
					{
						LinkManager.ClearDoubleClickCheck();
					}
				}
			);
		} );
	}

	// アクティビティ遷移後にブラウザが動いて落ちるのを防ぐ為
	// ブラウザ生成～読込み終了までブラウザ制御ボタンをロック
	public void PushButton(int _Id)
	{
		// Webviewが有効な期間はボタン押下を遮断
		if(m_WebViewLoadStarted == true) {
			return;
		}

		// The id selects the action: 0 opens the side menu, 20 opens point purchase, and 30 to 32
		// close the page, go back or go forward. 1 and 2 are the top tabs, 3 to 6 show categories
		// 0 to 3, 7 to 10 append the next page of those categories, and 100 or more opens a cached
		// row.
		if( _Id == 0 )
		{
			var scene = LinkManager.instance.getNowScene();

			if( LinkManager.IsSameSceneGroup( scene, LinkManager.Scene.LOUNGE ) ||
				scene == LinkManager.Scene.LOUNGE_COMMENT )
			{
				SideMenuFragment.Instance.OnClickMenuOpen();
			}
		}
		else if( _Id == 20 )
		{
			var scene = LinkManager.instance.getNowScene();

			if( LinkManager.IsSameSceneGroup( scene, LinkManager.Scene.LOUNGE ) ||
				scene == LinkManager.Scene.LOUNGE_COMMENT )
			{
				// The point button stays disabled until the purchase activity closes and
				// PaymentCloseCallback re-enables it.
				transform.Find( "PointButton" ).GetComponent<Button>().enabled = false;
				LinkManager.instance.execActivity
				(
					LinkManager.Scene.POINT_PURCHASE,
					-1,
					PaymentCloseCallback,
					-1, -1, -1,
					true,
					false,
					false
				);
			}
		}
		else if( _Id == 30 )
		{
			HideWeb();
		}
		else if( _Id == 31 )
		{
			GoBackWebView( );
		}
		else if( _Id == 32 )
		{
			GoForwardWebView();
		}
		else if( _Id == 1 )
		{
			m_SelectedTopTab = 1;

			var _TransformLounge = transform;
			var _TransformTopTabPanel = _TransformLounge.Find( "TopTabPanel" );
			var _TransformLoungeEventToggle = _TransformTopTabPanel.Find( "LoungeEventToggle" );
			var _TransformLoungeCommunityToggle = _TransformTopTabPanel.Find( "LoungeCommunityToggle" );

			// The active toggle gets no border, white text and the white icon. The inactive one
			// gets a 5-unit border and orange text.
			_TransformLoungeEventToggle.Find( "Frame" ).GetComponent<ProceduralImage.ProceduralImage>().BorderWidth = 0.0f;
			_TransformLoungeCommunityToggle.Find( "Frame" ).GetComponent<ProceduralImage.ProceduralImage>().BorderWidth = 5.0f;

			_TransformLoungeEventToggle.Find( "Text" ).GetComponent<Text>().color = Color.white;
			_TransformLoungeCommunityToggle.Find( "Text" ).GetComponent<Text>().color = m_OrangeColor;

			_TransformLoungeEventToggle.Find( "Icon" ).GetComponent<Image>().sprite = m_Icons[0];
			_TransformLoungeCommunityToggle.Find( "Icon" ).GetComponent<Image>().sprite = m_Icons[3];

			// Leaving the comment scene removes its activity and pops it from the scene stack
			// before the event scene is set.
			if( LinkManager.instance.getNowScene() == LinkManager.Scene.LOUNGE_COMMENT ) {
				LinkManager.instance.deleteActivity( LinkManager.instance.getNowScene() );
				LinkManager.instance.PopSceneStack();
			}

			LinkManager.instance.setNowScene( LinkManager.Scene.LOUNGE_EVENT );

			_TransformLounge.Find( "CategoryTabPanel" ).gameObject.SetActive( false );
			_TransformLounge.Find( "Panel2" ).gameObject.SetActive( false );
			_TransformLounge.Find( "Container" ).gameObject.SetActive( true );
			_TransformLounge.Find( "Community" ).gameObject.SetActive( false );

			// iOSによるコメントのキーボード入力がおかしくなる為
			// コメント関連が余っている場合は破棄
			// Destoryを行うとUI謎の非表示になる為
			// DestoryImmediateで実体を消す。
			var comment = Constant.Static.RtrsCanvasTop.Find("activity_community_comment");
			if( comment != null )
			{
				DestroyImmediate(comment.gameObject);
			}

			// Scrolls the list back to the top.
			_TransformLounge.Find<RectTransform>( "Container/ScrollView/Content" ).SetAnchoredPosition( 0, 0.0f );

			SendGoogleAnalyticsViewScene( 1 );

			// Reloads the last shown category, or category 0 if none was shown. Resetting
			// m_SelectedCategory forces a rebuild.
			var _Category = m_SelectedCategory != -1 ? m_SelectedCategory : 0;
			m_SelectedCategory = -1;
			ProcessCoroutine( SetupList( _Category ) );
		}
		else if( _Id == 2 )
		{
			// The community tab frees the list rows and clears every cache, so returning to the
			// event tab fetches the data again.
			DeleteScrollItem();
			
			m_SelectedTopTab = 2;

			var _TransformLounge = transform;
			var _TransformTopTabPanel = _TransformLounge.Find( "TopTabPanel" );
			var _TransformLoungeEventToggle = _TransformTopTabPanel.Find( "LoungeEventToggle" );
			var _TransformLoungeCommunityToggle = _TransformTopTabPanel.Find( "LoungeCommunityToggle" );

			_TransformLoungeEventToggle.Find( "Frame" ).GetComponent<ProceduralImage.ProceduralImage>().BorderWidth = 5.0f;
			_TransformLoungeCommunityToggle.Find( "Frame" ).GetComponent<ProceduralImage.ProceduralImage>().BorderWidth = 0.0f;

			_TransformLoungeEventToggle.Find( "Text" ).GetComponent<Text>().color = m_OrangeColor;
			_TransformLoungeCommunityToggle.Find( "Text" ).GetComponent<Text>().color = Color.white;

			_TransformLoungeEventToggle.Find( "Icon" ).GetComponent<Image>().sprite = m_Icons[1];
			_TransformLoungeCommunityToggle.Find( "Icon" ).GetComponent<Image>().sprite = m_Icons[2];

			LinkManager.instance.setNowScene( LinkManager.Scene.LOUNGE_COMMUNITY );
			
			for(int i = 0; i < 4; ++i) { // カテゴリ一覧
				m_EventDatas[i].Clear();
			}

			_TransformLounge.Find( "CategoryTabPanel" ).gameObject.SetActive( false );
			_TransformLounge.Find( "Panel2" ).gameObject.SetActive( false );
			_TransformLounge.Find( "Container" ).gameObject.SetActive( false );
			_TransformLounge.Find( "Community" ).gameObject.SetActive( true );

			ProcessCoroutine(SetupCommunity());
		}
		else if( _Id == 3 ) {
			SendGoogleAnalyticsViewScene( 3 );
			ProcessCoroutine( SetupList( 0 ) );
		}
		else if( _Id == 4 ) {
			SendGoogleAnalyticsViewScene( 4 );
			ProcessCoroutine( SetupList( 1 ) );
		}
		else if( _Id == 5 ) {
			SendGoogleAnalyticsViewScene( 5 );
			ProcessCoroutine( SetupList( 2 ) );
		}
		else if( _Id == 6 ) {
			SendGoogleAnalyticsViewScene( 6 );
			ProcessCoroutine( SetupList( 3 ) );
		}
		else if (_Id == 7) {
			// Ids 7 to 10 come from the "Item_Next" button and append the next page to the
			// category that is already drawn.
			ProcessCoroutine(SetupList(0, true));
		}
		else if (_Id == 8) {
			ProcessCoroutine(SetupList(1, true));
		}
		else if (_Id == 9) {
			ProcessCoroutine(SetupList(2, true));
		}
		else if (_Id == 10) {
			ProcessCoroutine(SetupList(3, true));
		}
		else {
			// For example, id 103 opens the fourth cached event of m_SelectedCategory.
			var _List = m_EventDatas[m_SelectedCategory];
			var _EventData = _List[_Id - 100];

			ProcessCoroutine( SetupEvent( _EventData ) );
		}
	}

	void PaymentCloseCallback()
	{
		transform.Find( "PointButton" ).GetComponent<Button>().enabled = true;
	}

	/// <summary>
	/// Sends a screen view for ids 1 to 6. Any other id sends nothing.
	/// </summary>
	void SendGoogleAnalyticsViewScene( int Id )
	{
		var ScreenName = string.Empty;

		switch( Id )
		{
		case 1: ScreenName = "016_lounge_event"; break;
		case 2: ScreenName = "016_lounge_community"; break;
		case 3: ScreenName = "016_lounge_all"; break;
		case 4: ScreenName = "016_lounge_gallery"; break;
		case 5: ScreenName = "016_lounge_mokuji"; break;
		case 6: ScreenName = "016_lounge_other"; break;
		}

		if( ScreenName != string.Empty )
		{
			GAManager.instance.sendScreenView( ScreenName );
		}
	}

	/// <summary>
	/// Ids 1 to 10 map to fixed categories. For row ids on the event tab, the category comes from
	/// m_SelectedCategory and the event's Id is sent as the page value. For example, id 102 in
	/// category 1 sends "016_lounge_gallery_event", "event" and the Id of the third cached event.
	/// </summary>
	void SendGoogleAnalyticsButtonEvent( int Id )
	{
		var EventCategory = string.Empty;
		var EventLabel = string.Empty;
		var EventPage = 0;

		switch( Id )
		{
		case 1: EventCategory = "016_lounge_event"; break;
		case 2: EventCategory = "016_lounge_community"; break;
		case 3: EventCategory = "016_lounge_all"; break;
		case 4: EventCategory = "016_lounge_gallery"; break;
		case 5: EventCategory = "016_lounge_mokuji"; break;
		case 6: EventCategory = "016_lounge_other"; break;
		case 7: EventCategory = "016_lounge_all_old"; break;
		case 8: EventCategory = "016_lounge_gallery_old"; break;
		case 9: EventCategory = "016_lounge_mokuji_old"; break;
		case 10: EventCategory = "016_lounge_other_old"; break;
		}

		if( Id >= 100 && m_SelectedTopTab == 1 )
		{
			switch( m_SelectedCategory )
			{
			case 0: EventCategory = "016_lounge_all_event"; break;
			case 1: EventCategory = "016_lounge_gallery_event"; break;
			case 2: EventCategory = "016_lounge_mokuji_event"; break;
			case 3: EventCategory = "016_lounge_other_event"; break;
			}

			if( EventCategory != string.Empty )
			{
				EventLabel = "event";
				var List = m_EventDatas[m_SelectedCategory];
				var EventData = List[Id - 100];
				EventPage = EventData.Id;
			}
		}

		if( EventCategory != string.Empty )
		{
			if( EventLabel == string.Empty )
			{
				GAManager.instance.sendEvent( EventCategory );
			}
			else
			{
				GAManager.instance.sendEvent( EventCategory, EventLabel, EventPage );
			}
		}
	}

	/// <summary>
	/// With isUpdate, it fetches the balance from "account/point" and stores it. In every case it
	/// redraws the label from Point.getPoint, capped by Point.MaxLimit. On an error it returns
	/// before redrawing.
	/// </summary>
	IEnumerator UpdatePoint(bool isUpdate = false)
	{
		if( isUpdate )
		{
			using
			(
				var _Api = new ApiConnectionBase
				(
					"account/point",
					"GET",
					null,
					"PaymentPage",
					ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
				)
			)
			{
				yield return _Api;
				
				if( _Api.IsError() )
				{
					InvalidCoroutine();
					yield break;
				}
				
				
				var _Point = _Api.GetJsonData().GetInt( "point" );
				Point.setPoint( _Point );			
			}
		}

		var txt = transform != null ? transform.Find<Text>( "PointButton/Text" ) : null;
		if( txt != null )
		{
			txt.text = Point.MaxLimit(Point.getPoint()).ToString();
		}
	}

	/// <summary>
	/// When AddLoad is false and the category is already drawn, it only shows the tab panels.
	/// Otherwise it fetches a page if needed, rebuilds or appends rows, and sizes the content.
	/// </summary>
	IEnumerator SetupList(int _Category , bool AddLoad = false)
	{
		var _Transform = transform;
		if(!AddLoad)
		{
			var Community = _Transform.Find<Community>("Community");
			if( Community != null ) { Community.Clear(); }
		}

		if( m_SelectedCategory == _Category && !AddLoad )
		{
			_Transform.Find( "CategoryTabPanel" ).gameObject.SetActive( true );
			_Transform.Find( "Panel2" ).gameObject.SetActive( true );
			yield break;
		}

		ModalLoadingSign.Show(false, 100);
		yield return new WaitForEndOfFrame();

		var _Container = _Transform.Find( "Container" );
		var _ScrollView = _Container.Find( "ScrollView" );
		var _Content = _ScrollView.Find( "Content" );

		if(!AddLoad)
		{
			_Container.gameObject.SetActive(false);
		}

		var _EventDatas = m_EventDatas[_Category];
		// A zero count marks the cache as stale (see the mismatch check below), so the cache is
		// dropped and the fetch starts again from offset 0.
		if( m_CategoryItemCounts[_Category] == 0 ) {
			_EventDatas.Clear();
		}
		int _Offset = _EventDatas.Count;

		// Counts from this response only. They stay all zero when the cache is used without a
		// request.
		int[] _ItemCounts = new int[4];
		if( _Offset == 0 || AddLoad)
		{
			using
			(
				var _Api = new ApiConnectionBase
				(
					"lounge",
					"GET",
					new Dictionary<string,string>()
										{
											{ "category", _Category.ToString() },
											{ "offset", _Offset.ToString() },
											{ "limit", "20" }
										},
					string.Empty, 
					ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
				)
			)
			{
				yield return _Api;
				
				if( _Api.IsError() )
				{
					InvalidCoroutine();
					yield break;
				}
				
				
				// An empty page restores the event UI and returns without changing the cache or
				// the rows.
				var _Events = _Api.GetJsonData()["events"];
				if( _Events.Count == 0 )
				{
					if( m_SelectedTopTab == 1 )
					{
						_Container.gameObject.SetActive( true );
						_Transform.Find( "CategoryTabPanel" ).gameObject.SetActive( true );
						_Transform.Find( "Panel2" ).gameObject.SetActive( true );
					}
					InvalidCoroutine();
					yield break;
				}

				// If the user switched to the community tab while the request was running, the
				// result is dropped.
				if( m_SelectedTopTab == 2 )
				{
					InvalidCoroutine();
					yield break;
				}

				// The tab labels come from the server. Each category's total is stored here only
				// if it is not set yet.
				var _Categories = _Api.GetJsonData()["categories"];
				for( var i = 0; i < _Categories.Count; i++ ) {
					m_Tabs[1].SetTextStrings( 1 + i, _Categories[i].GetString( "name" ), _Categories[i].GetString( "name" ) );
					_ItemCounts[i] = _Categories[i].GetInt( "num" );
					if( m_CategoryItemCounts[i] == 0 ) {
						m_CategoryItemCounts[i] = _ItemCounts[i];
					}
				}

				if( _Offset == 0 )
				{
					_EventDatas.Clear();
				}

				for(var i = 0; i < _Events.Count; i++)
				{
					var _Event = _Events[i];

					var _Id = _Event.GetInt( "id" );
					// Ids already in the cache are skipped, so overlapping pages do not add
					// duplicate rows.
					if( _EventDatas.Exists( x => x.Id == _Id ) ) { continue; }

					var _EventData = new EventData();

					_EventData.Id = _Event.GetInt( "id" );
					_EventData.IsAvailable = _Event.GetInt( "is_available" );
					_EventData.Url = _Event.GetString( "url" );
					_EventData.ThumbnailImageUrl = _Event.GetString( "thumbnail_image_url" );
					_EventData.CategoryName = _Event.GetString( "category_name" );
					_EventData.Name = _Event.GetString( "name" );
					_EventData.Desc = _Event.GetString( "description" );
					_EventData.StartTime = _Event.GetString( "start_time" );
					_EventData.FinishTime = _Event.GetString( "finish_time" );
					_EventData.Badge = _Event.GetInt( "badge" );
					_EventData.Point = _Event.GetInt( "point" );
					_EventData.PriviligePoint = _Event.GetInt( "privilege_point" );
					_EventData.IsNew = _Event.GetInt( "is_new" );
					_EventData.IsOld = _Event.GetInt( "is_old" );

					_EventDatas.Add( _EventData );
				}
			}
		}

		// Uses the fresh server total when one arrived, otherwise the stored one.
		var _ItemCount = 0;
		if( 0 < _ItemCounts[_Category] ) { _ItemCount = _ItemCounts[_Category]; }
		else                             { _ItemCount = m_CategoryItemCounts[_Category]; }

		// A category whose new total differs from the stored one is marked stale. For example,
		// stored 45 and server 47 sets the stored count to 0, and the next visit to that category
		// refetches from the start.
		for( var i = 0; i < 4; i++ ) {
			if( 0 < _ItemCounts[i] && _ItemCounts[i] != m_CategoryItemCounts[i] ) {
				m_CategoryItemCounts[i] = 0;
			}
		}

		_Container.gameObject.SetActive(true);
		transform.Find( "CategoryTabPanel" ).gameObject.SetActive( true );
		transform.Find( "Panel2" ).gameObject.SetActive( true );

		// Rows are laid out downward at negative y, starting 20 units below the top.
		float _x = 0.0f;
		float _y = 0.0f;
		float _Margine = 20.0f;
		_y -= _Margine;

		float _Stride = isTablet ? m_Stride * m_TabletScale : m_Stride;
		float _Scale = isTablet ? m_TabletScale : 1f;
	
		// A full rebuild destroys all rows and thumbnails and draws from index 0. An append
		// removes only "Item_Next" and continues below the existing rows: with 20 cached rows on a
		// phone, y starts at -20 - 20 × 225 = -4520.
		if(!AddLoad)
		{
			foreach (Transform _Child in _Content){ Destroy(_Child.gameObject); }
			DestroyRawImages();
			_Offset = 0;
		}
		else
		{
			Destroy(_Content.Find("Item_Next").gameObject);
			_y -= (_Stride * _Offset);
		}
		
		Transform _ItemTransform = null;
		// Row i is named "Item_i" and gets button id 100 + i.
		for(var i = _Offset; i < _EventDatas.Count; i++)
		{
			var _EventData = _EventDatas[i];
			if( isTablet ) {
				_ItemTransform = PrefabUtil.Create("prefab/LoungeItemTablet", _Content, false);
				_ItemTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(Constant.Static.RtrsCanvas.sizeDelta.x - 200f, 280f);
			}
			else {
				_ItemTransform = PrefabUtil.Create("prefab/LoungeItem", _Content, false);
				_ItemTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(Constant.Static.RtrsCanvas.sizeDelta.x - 20f, 200f);
			}

			_ItemTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
			_ItemTransform.name = "Item_" + i;

			var _RawImage = _ItemTransform.Find<RawImage>( "ThumbnailImage" );

			Vector2 _ImageSize;
			if (isTablet)
			{
				_ImageSize = new Vector2(280f, 280f);
			}
			else
			{
				_ImageSize = new Vector2(195f, 195f);
			}

			// The handle is kept so DestroyRawImages can free this thumbnail later.
			m_ReleaseHandles.Add( TextureManager.Load( ref _RawImage, _EventData.ThumbnailImageUrl, -1, -1, true, _ImageSize ) );

			_ItemTransform.Find( "CategoryPanel/Text" ).GetComponent<Text>().text = _EventData.CategoryName;
			_ItemTransform.Find( "TitleText" ).GetComponent<Text>().text = _EventData.Name;
			_ItemTransform.Find( "DescText" ).GetComponent<Text>().text = _EventData.Desc;

			// New rows get a warm tint, a red frame and the new badge. Old rows are grey with the
			// end badge. All other rows are plain and have no info badge.
			if( _EventData.IsNew == 1 ) {
				_ItemTransform.GetComponent<Image>().color = new Color( 255.0f / 255.0f, 220.0f / 255.0f, 186.0f / 255.0f );
				_ItemTransform.Find( "ThumbnailImage" ).GetComponent<RawImage>().color = new Color( 255.0f / 255.0f, 220.0f / 255.0f, 186.0f / 255.0f );
				_ItemTransform.Find( "FrameImage" ).GetComponent<Image>().color = new Color( 230.0f / 255.0f, 0.0f, 18.0f / 255.0f );
				_ItemTransform.Find( "CategoryPanel" ).GetComponent<Image>().color = new Color( 230.0f / 255.0f, 0.0f, 18.0f / 255.0f );
				_ItemTransform.Find( "InfoBadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_obi_new3@3x~ipad" : "res/bdg_obi_new3@3x" );
				_ItemTransform.Find( "InfoBadgeImage" ).gameObject.SetActive( true );
			} else if( _EventData.IsOld == 1 ) {
				_ItemTransform.GetComponent<Image>().color = Color.white;
				_ItemTransform.Find( "ThumbnailImage" ).GetComponent<RawImage>().color = Color.white;
				_ItemTransform.Find( "FrameImage" ).GetComponent<Image>().color = new Color( 160.0f / 255.0f, 160.0f / 255.0f, 160.0f / 255.0f );
				_ItemTransform.Find( "CategoryPanel" ).GetComponent<Image>().color = new Color( 128.0f / 255.0f, 128.0f / 255.0f, 128.0f / 255.0f );
				_ItemTransform.Find( "InfoBadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_obi_end3@2x~ipad" : "res/bdg_obi_end3@3x" );
				_ItemTransform.Find( "InfoBadgeImage" ).gameObject.SetActive( true );
			} else {
				_ItemTransform.GetComponent<Image>().color = Color.white;
				_ItemTransform.Find( "ThumbnailImage" ).GetComponent<RawImage>().color = Color.white;
				_ItemTransform.Find( "FrameImage" ).GetComponent<Image>().color = new Color( 160.0f / 255.0f, 160.0f / 255.0f, 160.0f / 255.0f );
				_ItemTransform.Find( "CategoryPanel" ).GetComponent<Image>().color = new Color( 128.0f / 255.0f, 128.0f / 255.0f, 128.0f / 255.0f );
				_ItemTransform.Find( "InfoBadgeImage" ).gameObject.SetActive( false );
			}

			// The term text is "start〜" when there is no finish time and "start〜finish" when both
			// are set. It is hidden whenever the start time is empty.
			if( _EventData.FinishTime == string.Empty && _EventData.StartTime != string.Empty ) {
				_ItemTransform.Find( "TermText" ).gameObject.SetActive( true );
				_ItemTransform.Find( "TermText" ).GetComponent<Text>().text = _EventData.StartTime + "〜";
			} else if( _EventData.StartTime != string.Empty ) {
				_ItemTransform.Find( "TermText" ).gameObject.SetActive( true );
				_ItemTransform.Find( "TermText" ).GetComponent<Text>().text = _EventData.StartTime + "〜" + _EventData.FinishTime;
			} else {
				_ItemTransform.Find( "TermText" ).gameObject.SetActive( false );
			}

			// A privilege point value above zero takes priority. After that, Badge 1 gives the
			// point badge, 2 the free badge, and any other value the buy badge.
			if( _EventData.PriviligePoint > 0 ) {
				_ItemTransform.Find( "BadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_pointbase2@3x~ipad" : "res/bdg_pointbase2@3x" );
			}
			else if( _EventData.Badge == 1 ) {
				_ItemTransform.Find( "BadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_point@3x~ipad" : "res/bdg_point@3x" );
			} else if( _EventData.Badge == 2 ) {
				_ItemTransform.Find( "BadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_free2@3x~ipad" : "res/bdg_free2@3x" );
			} else {
				_ItemTransform.Find( "BadgeImage" ).GetComponent<Image>().sprite = Resources.Load<Sprite>( isTablet ? "res/bdg_buy@3x~ipad" : "res/bdg_buy@3x" );
			}

			// A privilege point value of 50, for example, shows "+50p" in italic, raised.
			// Otherwise the label "Np" is shown only when Point > 0 and Badge is not 3.
			if( _EventData.PriviligePoint > 0 ) { // ポイント還元キャンペーン
				var pointText = _ItemTransform.Find( "BadgeImage/PointText" );
				pointText.gameObject.SetActive( true );
				pointText.GetComponent<Text>().text = "+" + _EventData.PriviligePoint + "p";
				pointText.GetComponent<Text>().fontStyle = FontStyle.Italic;
				pointText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, isTablet ? 30f : 15f);
			}
			else {
				var pointText = _ItemTransform.Find( "BadgeImage/PointText" );
				pointText.gameObject.SetActive( ( _EventData.Point > 0 ) );
				if(_EventData.Badge == 3) {
					pointText.gameObject.SetActive( false );
				}
				pointText.GetComponent<Text>().text = _EventData.Point + "p";
				pointText.GetComponent<Text>().fontStyle = FontStyle.Normal;
				pointText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			}

			_y -= _Stride;

			AddButtonEvent( _ItemTransform.GetComponent<Button>(), 100 + i, true );
			_ItemTransform.GetComponent<Button>().transition = Selectable.Transition.None;
		}

		// While fewer events are cached than the total, an "Item_Next" button is added. Its id, 7
		// + category, loads the next page.
		if( _EventDatas.Count < _ItemCount )
		{
			_ItemTransform = PrefabUtil.Create("prefab/LoungeButton", _Content, false);
			_ItemTransform.GetComponent<RectTransform>().localScale = new Vector2(_Scale, _Scale);
			_ItemTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
			_ItemTransform.name = "Item_Next";

			AddButtonEvent( _ItemTransform.GetComponent<Button>(), 7 + _Category, true );
			_ItemTransform.GetComponent<Button>().transition = Selectable.Transition.None;

			_y -= _Stride;
			_y -= 150f;
		} else {
			_y -= 180f;
		}

		// Turns the final y into the content height. For example, 3 phone rows with no next button
		// give y = -20 - 675 - 180 = -875; with the container at y 0, the height is 875 + 20 - 100
		// = 795.
		_y = -_y - _Container.GetComponent<RectTransform>().anchoredPosition.y;
		_y += _Margine;
		_y -= 100f;

		_Content.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(_Content.GetComponent<RectTransform>().sizeDelta.x, _y);

		// The visible area given to VisibleController starts at y -1200 (-3500 on tablets) and
		// spans the canvas width and the canvas height × scale + 500.
		float _OffsetY = isTablet ? -3500f : -1200f;
		var _RectSize = Constant.Static.RtrsCanvas.sizeDelta;
		var _ViewRect = new Rect(new Vector2(0, _OffsetY), new Vector2( _RectSize.x, _RectSize.y * _Scale + 500));
		var _RectTransform = _ScrollView.GetComponent<RectTransform>(); 

		var visibleCtrl = _Content.GetComponent<VisibleController>();
		if( visibleCtrl == null )
		{
			visibleCtrl = _Content.gameObject.AddComponent<VisibleController>();
		}
		visibleCtrl.Setup( _ViewRect, ref _RectTransform );

		// The category is recorded only after its rows exist, so the early exit above matches what
		// is drawn.
		m_SelectedCategory = _Category;

		InvalidCoroutine();

		// A pending event_id link opens the cached event with that id. finishLink consumes the
		// parameter first, so the link is not handled again on the next rebuild.
		if( LinkManager.instance.hasParam( "event_id" ) ) {
			int _EventId = LinkManager.instance.getParam( "event_id" );
			LinkManager.instance.finishLink();

			for(int i = 0; i < 4; ++i)
			{
				var _EventDatas2 = m_EventDatas[i];

				for(var j = 0; j < _EventDatas2.Count; j++)
				{
					if(_EventDatas2[j].Id == _EventId)
					{
						ProcessCoroutine( SetupEvent( _EventDatas2[j] ) );
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Asks "lounge/event" which flow applies. Flow 1 opens a URL, 2 confirms a privilege point
	/// spend, 3 confirms a purchase showing both notices, and 4 opens point purchase and then
	/// refreshes the label. Any other flow only clears the coroutine.
	/// </summary>
	IEnumerator SetupEvent(EventData _EventData)
	{
		ModalLoadingSign.Show(true, 100);

		using
		(
			var _Api = new ApiConnectionBase
			(
				"lounge/event",
				"GET",
				new Dictionary<string,string>()
                {
					{ "event_id", _EventData.Id.ToString() }
                },
				string.Empty, 
				ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
			)
		)
		{
			yield return _Api;
			ModalLoadingSign.Hide(true);

			if( _Api.IsError() )
			{
				InvalidCoroutine();
				yield break;
			}
						
			int _Flow = (int)_Api.GetJsonData()["flow"];
			string _Notice = (string)_Api.GetJsonData()["notice"];
			string _Notice2 = (string)_Api.GetJsonData()["notice2"];
			
			if(_Flow == 1) {
				string _Url = (string)_Api.GetJsonData()["url"];

				// A leading '#' names an in-app activity, so "#abc" calls launchActivity("abc").
				// The loading sign was already hidden above.
				if ( _Url != string.Empty && _Url.Substring(0,1) == "#" )
				{
					_Url = _Url.Substring(1);
					LinkManager.instance.launchActivity( _Url );
					yield break;
				}

				// new Uri throws on a relative or malformed URL.
				Uri uri = new Uri(_Url);
					
				if (uri.Scheme.Equals("magazinepocket"))
				{
					LinkManager.instance.launchActivity(_Url);
					yield break;
				}

				_Url = WebviewMessageManager.WebviewLink(_Url);

				// Clears the record before starting the page, so that ShowWebView becomes the
				// tracked coroutine.
				InvalidCoroutine();
				ProcessCoroutine(ShowWebView( _Url , _EventData.Id));
				yield break;
			}
			else if( _Flow == 2 ) {
				SystemDialog.ShowDialogConfirm (
					new SystemDialog.DialogConfirm () {
						Text = _Notice,
						ActionYes = () => {
							SystemDialog.Hide();
							ProcessCoroutine( ProcessPrivilegePoint( _EventData ) );
						}
					}
				);
			}
			else if( _Flow == 3 ) {
				SystemDialog.ShowDialogConfirm (
					new SystemDialog.DialogConfirm () {
						Text = _Notice + "\n" + _Notice2,
						ActionYes = () => {
							SystemDialog.Hide();
							ProcessCoroutine( ProcessBuyPoint( _EventData ) );
						}
					}
				);
			}
			else if( _Flow == 4 ) {
				SystemDialog.ShowDialogConfirm (
					new SystemDialog.DialogConfirm () {
						Text = _Notice,
						ActionYes = () => {
							SystemDialog.Hide();

							LinkManager.instance.execActivity
							(
								LinkManager.Scene.POINT_PURCHASE,
								0,
								() => {
									ProcessCoroutine( UpdatePoint() );
								},
								-1, -1, -1,
								true,
								false,
								false
							);
						}
					}
				);
			}
		}

		InvalidCoroutine();
		
		yield break;
	}

	/// <summary>
	/// Posts the privilege point spend. On success it reloads the point value and reopens the event
	/// with fresh lists.
	/// </summary>
	IEnumerator ProcessPrivilegePoint(EventData _EventData)
	{
		using
		(
			var _Api = new ApiConnectionBase
			(
				"lounge/privilege/point",
				"POST",
				new Dictionary<string,string>( )
				{
					{ "event_id", _EventData.Id.ToString() }
				},
				string.Empty,
				ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
			)
		)
		{
			yield return _Api;
			
			if( _Api.IsError() )
			{
				InvalidCoroutine();
				yield break;
			}

		}
		LinkManager.instance.ReloadPoint( false );

		ShowEventAndUpdate( _EventData );

		InvalidCoroutine();

		yield break;
	}

	/// <summary>
	/// Posts the point purchase for this event. On success it reloads the point value and reopens
	/// the event with fresh lists.
	/// </summary>
	IEnumerator ProcessBuyPoint(EventData _EventData)
	{
		using
		(
			var _Api = new ApiConnectionBase
			(
				"payment/point/event",
				"POST",
				new Dictionary<string,string>( )
				{
					{ "event_id", _EventData.Id.ToString() }
				},
				string.Empty,
				ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
			)
		)
		{
			yield return _Api;
			
			if( _Api.IsError() )
			{
				InvalidCoroutine();
				yield break;
			}

		}
		LinkManager.instance.ReloadPoint( false );

		ShowEventAndUpdate( _EventData );

		InvalidCoroutine();

		yield break;
	}

	/// <summary>
	/// Clears every cache and forces a rebuild. The three coroutines started here then run at the
	/// same time, and only SetupList stays recorded in m_ProcessCoroutine.
	/// </summary>
	void ShowEventAndUpdate( EventData _EventData )
	{
		for (int i = 0; i < 4; ++i) { 
			m_EventDatas[i].Clear();
		}
		
		var _Category = m_SelectedCategory;
		m_SelectedCategory = -1;

		ModalLoadingSign.Show( false, 100 );
		ProcessCoroutine(SetupEvent( _EventData ));
		ProcessCoroutine ( UpdatePoint() );
		ProcessCoroutine(SetupList( _Category ));
	}

	/// <summary>
	/// A nonzero community_id link opens the comment activity for that community. The link is
	/// consumed in either case, and then the community list is shown.
	/// </summary>
	IEnumerator SetupCommunity()
	{
		if( LinkManager.instance.hasParam( "community_id" ) ) {
			int _CommunityId = LinkManager.instance.getParam( "community_id" );

			if( _CommunityId != 0 ) {
				LinkManager.instance.execActivity( LinkManager.Scene.LOUNGE_COMMENT, -1, null );
				CommunityComment.Create();
				CommunityComment.Instance.onCreate( _CommunityId );
				CommunityComment.Instance.OnClickMenuOpen();
			}

			LinkManager.instance.finishLink();
		}

		var _Community = transform.Find<Community>( "Community" );
		_Community.ViewCommunityList();

		InvalidCoroutine();

		yield break;
	}
}
