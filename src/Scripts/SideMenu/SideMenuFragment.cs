/*
 * Drives a slide-in side menu. It is a lazily found or created singleton under the main canvas
 * that moves its panel horizontally with DOTween and dims the screen with a mask image; the mask's
 * button closes the menu. Opening registers the menu as a scene with LinkManager, fetches the
 * magazine list in a coroutine and hands it to SideMenuAdapter, which builds rows for the selected
 * tab. Bottom buttons go to scenes or to the settings screen, then run the one-shot ActOnClose
 * callback. Start hides the object unless it is already open or animating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using DG.Tweening;
using CALLEVEL;
using UnityEngine.Events;

/// <summary>
/// サイドメニュー
/// </summary>
public class SideMenuFragment : MonoBehaviour {

	private const string TAG = "SideMenuFragment";
	private const string TAGd = "SideMenuFragment - ";

	/// <summary>
	/// True only from Start until OnDestroy; ActionClickMenu deactivates the object on close only
	/// when this is set, and OnErrorMenuHide does nothing until then.
	/// </summary>
	private bool isInitEnd;

	/// <summary>
	/// メニュー表示状態
	/// </summary>
	[ShowOnly]
	public bool isMenuOpen;

	/// <summary>
	/// メニュー遷移完了までクリックマスクをかける
	/// </summary>
	[ShowOnly]
	private bool isDisableClickMask = false;

	/// <summary>
	/// クローズ時のコールバック
	/// </summary>
	public UnityAction ActOnClose;

	/// <summary>
	/// 雑誌クリック時のコールバック
	/// </summary>
	public UnityAction<int, int> ActOnClickMagazine;

	/// <summary>
	/// 次号タグテキスト
	/// </summary>
	Text mNextMagazineText;

	/// <summary>
	/// 体験版残り日数テキスト
	/// </summary>
	Text mTrailerRemainingDaysText = null;

	RectTransform rtrsMenu;
	RectTransform rtrsTabL;
	RectTransform rtrsTabR;

	Transform TrsNoContent = null;

	Image imgMask;

	/// <summary>
	/// Closed X position of the panel, read from the prefab layout in Awake; the open position is
	/// always 0.
	/// </summary>
	float defaultSideMenuPosX;

	/// <summary>
	/// The single tracked list-loading coroutine; ProcessCoroutine stops it before starting
	/// another, so a reload cancels a fetch still in progress.
	/// </summary>
	private System.Collections.IEnumerator m_ProcessCoroutine;

	/// <summary>
	/// Coroutine waiting for the settings screen, replaced on each StartSettingCoroutine call.
	/// </summary>
	private System.Collections.IEnumerator m_SettingCoroutine;

	GameObject PrefabViewSideMenuMagazineRow;

	/// <summary>
	/// 現在選択されているタブ番号
	/// </summary>
	int tabNo;

	/// <summary>
	/// リストアダプター
	/// </summary>
	SideMenuAdapter sidemenuAdapter;
	/// <summary>
	/// Cell view data is filled by ref in setMenuItems and reused by Close; the stored response
	/// lets a tab switch rebuild rows without another request.
	/// </summary>
	SideMenuAdapter.CellInfoViewData sidemenuCellViewData;
	MagazineMenuConnection.Response sidemenuConnectRes;

	/// <summary>
	/// サイドメニューのシーンを閉じるタイミング
	/// </summary>
	public enum SceneCloseType
	{
		/// <summary>
		/// そのまま削除
		/// </summary>
		NORMAL_DELETE = 0,

		/// <summary>
		/// さらにその上のシーンも削除
		/// </summary>
		FORCE_DELETE,

		/// <summary>
		/// 現在のシーンは削除しない
		/// </summary>
		NONE
	}

	/// <summary>
	/// サイドメニューのインスタンスを返す
	/// </summary>
	/// <value>The instance.</value>
	public static SideMenuFragment Instance
	{
		get
		{
			if( instance == null )
			{
				// GameObject.Find returns null when this canvas path is absent, so the lookup only
				// works once that hierarchy exists.
				Transform trs_parent = GameObject.Find( "Main Camera/Canvas/Top" ).GetComponent<Transform>();
				SideMenuFragment obj = PrefabUtil.FindOrCreate<SideMenuFragment>("prefab/activity_sidemenu", trs_parent);
				SideMenuFragment.instance = obj;
			}
			return instance;
		}
	}
	static SideMenuFragment instance = null;

	//Awake
	private void Awake()
	{
		this.isInitEnd = false;

		isMenuOpen = false;

		tabNo = 1;
		rtrsMenu = transform.Find("view_side_menu").GetComponent<RectTransform>();
		Transform header_trs = rtrsMenu.Find("view_side_menu_header");
		rtrsTabL = header_trs.Find("TabL").GetComponent<RectTransform>();
		rtrsTabR = header_trs.Find("TabR").GetComponent<RectTransform>();

		// isInit true wires the tab buttons without touching the adapter, which does not exist yet
		// in Awake.
		OnClickSelectTab(tabNo, true);

		defaultSideMenuPosX = rtrsMenu.anchoredPosition.x;
		imgMask = GetComponent<Image>();
		imgMask.enabled = false;

		//下ボタン
		Transform foot_trs = rtrsMenu.Find("bottom");
		Button[] btnList = foot_trs.GetComponentsInChildren<Button>();
		foreach (Button btn  in btnList)
		{
			// Only buttons whose name starts with "MenuBtn" are wired, and the text after those
			// seven characters is parsed as the button number, e.g. "MenuBtn07" gives 7. int.Parse
			// throws if that suffix is not an integer.
			if(btn.name.IndexOf("MenuBtn") == 0)
			{
				int no = int.Parse(btn.name.Substring(7));

				// no is declared inside the loop, so each listener captures its own button number.
				btn.onClick.AddListener(() =>
				{
					LinkManager.DoubleClickCheck(()=>{
						OnClickMenuButton(no);
					});
				});
			}
		}

		// Forced, so the settings prefab is found or created and activated at startup.
		CreateSetting(true);
	}

	//破棄
	private void OnDestroy()
	{
		this.isInitEnd = false;
		DestroyAdapter();
	}

	//有効化
	private void OnEnable()
	{
		// With false the current isMenuOpen is used, so enabling while closed loads nothing;
		// OnClickMenuOpen activates first and then calls ReloadAdapter(true) itself.
		ReloadAdapter(false);
	}

	private void Start()
	{
		PrefabViewSideMenuMagazineRow = Resources.Load("prefab/view_side_menu_magazine_row") as GameObject;

		this.isInitEnd = true;

		// アニメーション中
		if( isMenuOpen || DOTween.IsTweening( this.rtrsMenu ))
		{
			return;
		}

		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// アダプターを破棄して再度表示する
	/// </summary>
	public void ReloadAdapter( bool _isMenuOpen = false )
	{
		// A false argument means "use the current state"; true forces the load even before
		// isMenuOpen flips.
		if( _isMenuOpen == false )
		{
			_isMenuOpen = isMenuOpen;
		}

		// Before the new fetch, the back-number image is set from the value stored by the previous
		// response; with init true an int.MaxValue value leaves it untouched.
		if( this.gameObject.activeSelf && _isMenuOpen == true)
		{
			//バックナンバーのメニューを無効化する
			setBacknumberButton( LinkManager.instance.backnumberSidemenuType, true );

			ProcessCoroutine( CreateAdapter() );
		}
	}

	//リストを再表示
	private IEnumerator CreateAdapter()
	{
		// Clears old rows, the stored response and any no-content view, then waits one frame
		// before connecting.
		DestroyAdapter();
		yield return null;

		//通信開始
		this.sidemenuConnectRes = null;
		using (var con = new MagazineMenuConnection())
		{
			yield return con;

			// On error the response stays null, which selects the no-content branch below.
			if (con.IsError() == false)
			{
				this.sidemenuConnectRes = con.res;
			}

			if(this.sidemenuConnectRes != null)
			{
				sidemenuCellViewData = new SideMenuAdapter.CellInfoViewData();
				sidemenuCellViewData.scrollContent = rtrsMenu.Find("Panel/ScrollView/ScrollContent").GetComponent<RectTransform>();
				sidemenuCellViewData.prefabCell = PrefabViewSideMenuMagazineRow;
				sidemenuCellViewData.OnClick = (id, id_per_magazine) => {
					OnClickSelectMagazine(id, id_per_magazine);
				};

				this.sidemenuAdapter = new SideMenuAdapter();
				// tabNo chooses which list the adapter builds from the shared response.
				this.sidemenuAdapter.setMenuItems (this.sidemenuConnectRes, this.tabNo, ref sidemenuCellViewData);

				//バックナンバーを取得して表示
				LinkManager.instance.backnumberTitleName = this.sidemenuConnectRes.rankingName;
				// Kept on LinkManager so later ReloadAdapter calls can set the button image before
				// the next response arrives.
				LinkManager.instance.backnumberSidemenuType = this.sidemenuConnectRes.buttonMagaList;
				setBacknumberButton( LinkManager.instance.backnumberSidemenuType, false );
			}
			else
			{
				// Failure path: shows an empty content view with a reload button; the button
				// reruns CreateAdapter through ProcessCoroutine, and its DestroyAdapter step
				// removes this view first.
				this.TrsNoContent = LinkManager.instance.setContentView(transform.Find("view_side_menu/Panel"), string.Empty, 0f);
				GameObject prefabBacknumberButton = Resources.Load<GameObject>("prefab/view_magazine_reload");
				Transform batrs = TrsNoContent.Find ("base/button");

				var rtr = PrefabUtil.Create<RectTransform>(prefabBacknumberButton, batrs);
				var btn = rtr.Find("Button").GetComponent<Button>();

				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() =>{
					LinkManager.DoubleClickCheck(()=>{
						ProcessCoroutine(this.CreateAdapter());
					});
				});
			}
		}
	}

	/// <summary>
	/// Clearing the adapter reference also stops OnClickSelectTab from rebuilding rows from the
	/// cleared response.
	/// </summary>
	private void DestroyAdapter()
	{
		// リストアダプターを削除
		if( this.sidemenuAdapter != null ){
			this.sidemenuAdapter.Close (this.sidemenuCellViewData);
			this.sidemenuAdapter = null;
		}

		this.sidemenuConnectRes = null;

		DestroyNoContent();
	}

	private void DestroyNoContent()
	{
		if(this.TrsNoContent != null){
			// Removed at once instead of at the end of the frame.
			DestroyImmediate( TrsNoContent.gameObject );
			TrsNoContent = null;
		}
	}



	/// <summary>
	/// コルーチン開始
	/// </summary>
	public Coroutine ProcessCoroutine( IEnumerator _Coroutine )
	{
		// Only one coroutine is tracked; starting a new one always stops the previous one.
		if ( this.m_ProcessCoroutine != null )
		{
			base.StopCoroutine( this.m_ProcessCoroutine );
		}

		this.m_ProcessCoroutine = _Coroutine;
		return base.StartCoroutine( this.m_ProcessCoroutine );
	}

	/// <summary>
	/// 汎用コルーチンを破棄
	/// </summary>
	private void InvalidCoroutine()
	{
		// Forgets the reference without stopping the coroutine, so a later ProcessCoroutine will
		// not stop it.
		this.m_ProcessCoroutine = null;
	}


	/// <summary>
	/// サイト内共通メニューバックナンバーのボタンの画像を更新
	/// </summary>
	private void setBacknumberButton( int val, bool init = false )
	{
		// Value 1 selects the manga sprite; any other value, including int.MaxValue when init is
		// false, selects the default sprite.
		if( init && val == int.MaxValue )
		{
			return;
		}

		Transform backnumberImage_trs = rtrsMenu.Find("bottom/MenuBtn02/Image");
		if( backnumberImage_trs != null )
		{
			string TexturePath = "res/btn_menu02@3x";
			if( val == 1 )
			{
				TexturePath = "res/sidemenu_manga";
			}

			var img = backnumberImage_trs.GetComponent<Image>();
			img.sprite = Resources.Load<Sprite>(TexturePath);
		}
	}


	/// <summary>
	/// 下部ボタンクリック
	/// </summary>
	/// <param name="no">No.</param>
	public void OnClickMenuButton( int no )
	{
		LinkManager.Scene nSceneA = LinkManager.Scene.NONE;
		// Captured before deleteActivity so the scene shown before the menu can still be deleted
		// after navigation.
		LinkManager.Scene sceneBefore = LinkManager.instance.GetBeforeScene(false, 1);

		// Buttons 3, 9 and 10 keep the current activity; every other number, including ones with
		// no case below, calls deleteActivity(null) first.
		if(no != 3 && no != 9 && no !=10)
		{
			LinkManager.instance.deleteActivity(null);
		}

		switch( no ) {
			case 1 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_campaign");
				nSceneA = LinkManager.Scene.CAMPAIGN;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 2 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_sakuhingotoniyomu");
				nSceneA = LinkManager.Scene.BACK_NUMBER3;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;

			// Leaves the menu open; CreateSetting ensures the settings object exists before the
			// subscription link is launched.
			case 3 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_teikikoudoku");
				CreateSetting();
				LinkManager.instance.launchActivity("magazinepocket://setting/subscription");
				break;

			case 4 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_pointpresent");
				nSceneA = LinkManager.Scene.PRIVILEGE_EPISODE;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 5 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_tameshiyomi");
				nSceneA = LinkManager.Scene.FIRST_EPISODE;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 6 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_hondana");
				nSceneA = LinkManager.Scene.BOOKSHELF_MAGAZINE;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 7 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_backnumber");
				nSceneA = LinkManager.Scene.BACK_NUMBER2;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 8 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_lounge");
				nSceneA = LinkManager.Scene.LOUNGE;
				LinkManager.instance.execActivity(nSceneA);
				OnClickMenuClose();
				break;
			case 9 :
				CALLEVEL.GAManager.instance.sendEvent("010_menu_point");
				// Unlike the other scene cases, the menu is closed with FORCE_DELETE before
				// navigating.
				OnClickMenuClose( SideMenuFragment.SceneCloseType.FORCE_DELETE );
				LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE);
				break;
			// Leaves the menu open and waits for the settings screen to finish setup before
			// opening it.
			case 10:
                CALLEVEL.GAManager.instance.sendEvent("010_menu_set");
				StartSettingCoroutine(true);
				break;
		}

		// Set only by cases 1, 2 and 4–8; the scene recorded before the click is deleted when it
		// is in a different group from the destination.
		if(nSceneA != LinkManager.Scene.NONE)
		{
			//A以外のシーンはサイドメニューからシーン遷移する時は削除
			if(sceneBefore != LinkManager.Scene.NONE && !LinkManager.IsSameSceneGroup(sceneBefore, nSceneA))
			{
				LinkManager.instance.deleteActivity(sceneBefore);
			}
		}

		// One-shot: cleared after invoking, so a callback runs for at most one close.
		if( ActOnClose != null ){
			ActOnClose();
			ActOnClose = null;
		}
	}

	public void StartSettingCoroutine(bool _IsExecActivity)
	{
		// Stopping first means a second tap restarts the wait instead of running two waits.
		StopSettingCoroutine();
		this.m_SettingCoroutine = OpenMenuForSetting(_IsExecActivity);
		StartCoroutine(this.m_SettingCoroutine);
	}

	private void StopSettingCoroutine()
	{
		if (this.m_SettingCoroutine != null)
		{
			StopCoroutine(this.m_SettingCoroutine);
			this.m_SettingCoroutine = null;
		}
	}

	private IEnumerator OpenMenuForSetting(bool _IsExecActivity)
	{
		// Blocks the mask button and back key from closing the menu while waiting.
		this.isDisableClickMask = true;

		CreateSetting(false);

		// Waits until IsSetupedTop, giving up after 60 seconds of summed deltaTime; on timeout
		// settings is not opened and the block is lifted.
		float setupedtimeout = 0f;
		Settings settings = PrefabUtil.FindOrCreate<Settings>("prefab/Settings", GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset").transform);
		while (settings.IsSetupedTop() == false)
		{
			if ((setupedtimeout += Time.deltaTime) > 60f)
			{
				StopSettingCoroutine();
				this.isDisableClickMask = false;
				yield break;
			}
			yield return null;
		}

		this.isDisableClickMask = false;

		StopSettingCoroutine();

		OpenSettings(_IsExecActivity);
	}

	//サイドメニューの開閉状態を切り替える（isNoAnimation 指定時はアニメーションしない）
	private void ActionClickMenu( bool isNoAnimation = false )
	{
		// Runs when the tween completes, or at once without animation. An open menu gets one close
		// listener on the mask button, and closing removes all listeners, so listeners do not pile
		// up across opens.
		var funcComplite = new UnityAction(()=>{

			imgMask.enabled = isMenuOpen;

			Button btn = GetComponent<Button>();
			if( isMenuOpen )
			{
				btn.onClick.AddListener( ()=>{
					LinkManager.DoubleClickCheck(()=>{
						if( this.isDisableClickMask == false ) {
							OnClickMenuClose( SideMenuFragment.SceneCloseType.FORCE_DELETE );
						}
					} );
				});
			}
			else
			{
				btn.onClick.RemoveAllListeners();
				if( this.isInitEnd )
					this.gameObject.SetActive( false );
			}
		});

		//現在の開閉状態を反転させる
		this.isMenuOpen = !this.isMenuOpen;

		if( isNoAnimation == false )
		{
			// Open slides to x = 0 and fades the mask to alpha 0.5 over 0.25 s; close returns to
			// the default X and alpha 0. OnStart enables the mask so the fade-out is visible.
			rtrsMenu.DOAnchorPosX( isMenuOpen ? 0 : defaultSideMenuPosX, 0.25f ).SetEase( Ease.OutCubic );
			imgMask.DOColor( new Color( 0,0,0, isMenuOpen ? 0.5f : 0.0f ), 0.25f )
			.OnStart( ()=>{ imgMask.enabled=true; })
			.OnComplete( ()=>{
				funcComplite();
			});
		}
		else
		{
			rtrsMenu.SetAnchoredPositionX( isMenuOpen ? 0 : defaultSideMenuPosX );
			imgMask.color = new Color( 0,0,0, isMenuOpen ? 0.5f : 0.0f );
			funcComplite();
		}
	}

	/// <summary>
	/// Instant close with no tween and no ActOnClose, which also removes MAGAZINE_SIDE_MENU from
	/// the scene stack; it does nothing before Start or when already closed.
	/// </summary>
	public void OnErrorMenuHide()
	{
		if( this.isInitEnd && isMenuOpen )
		{
			this.isMenuOpen = false;
			this.isDisableClickMask = false;

			rtrsMenu.anchoredPosition = new Vector2( defaultSideMenuPosX, 0 );
			imgMask.color = new Color( 0,0,0, 0 );
			imgMask.enabled = false;
			Button btn = GetComponent<Button>();
			btn.onClick.RemoveAllListeners();

			this.gameObject.SetActive( false );

			LinkManager.instance.RemoveSceneStack( LinkManager.Scene.MAGAZINE_SIDE_MENU );
		}

	}

	/// <summary>
	/// メニュー開くボタンクリック時
	/// </summary>
	public void OnClickMenuOpen()
	{
		if( isMenuOpen == false )
		{
			//アニメーション中
			if( DOTween.IsTweening( this.rtrsMenu ) )
			{
				return;
			}

			// Registers the side menu with a back-key callback that force-closes it unless the
			// settings wait is in progress.
			LinkManager.instance.SetOtherActivity( LinkManager.Scene.MAGAZINE_SIDE_MENU , new LinkManager.PushBackKeyCallback( () =>
			{
				if( this.isDisableClickMask == false )
				{
					OnClickMenuClose( SideMenuFragment.SceneCloseType.FORCE_DELETE );
				}
			} ) );

			// Order matters: activation runs OnEnable while isMenuOpen is still false, so it loads
			// nothing; ReloadAdapter(true) then starts the fetch, and ActionClickMenu flips the
			// state and animates.
			this.gameObject.SetActive( true );
			this.gameObject.transform.SetAsFirstSibling();
			CALLEVEL.GAManager.instance.sendEvent("010_menu");
			ReloadAdapter( true );
			ActionClickMenu();

			Canvas.ForceUpdateCanvases();
		}
	}

	/// <summary>
	/// メニューを閉じるための関数
	/// </summary>
	/// <returns>閉じた場合は TRUE</returns>
	public bool OnClickMenuClose( SideMenuFragment.SceneCloseType _LinkDeleteType = SceneCloseType.NORMAL_DELETE )
	{
		// Returns false with no side effects when the menu is already closed or still animating.
		if( isMenuOpen == false )
		{
			return false;
		}

		//アニメーション中
		if( DOTween.IsTweening( this.rtrsMenu ) )
		{
			return false;
		}

		// NONE leaves the scene stack alone; the magazine click uses it after execActivity has
		// already navigated.
		if( _LinkDeleteType == SceneCloseType.NONE )
		{
			//ActivityManagerのシーン削除は行わない
		}
		else
		{
			if( _LinkDeleteType == SceneCloseType.FORCE_DELETE )
			{
				//Activityマネージャーを管理するマネージャー。実機動作中アプリがバックした際はこのメソッドを通らないためここで削除 
				LinkManager.instance.SetActivityEnd( false , false );
			}

			// If the side menu is the current scene its activity is ended; otherwise only its
			// stack entry is removed.
			if( LinkManager.instance.getNowScene() == LinkManager.Scene.MAGAZINE_SIDE_MENU )
			{
				//Activityマネージャーを管理するマネージャー。実機動作中アプリがバックした際はこのメソッドを通らないためここで削除 
				LinkManager.instance.SetActivityEnd( false , false );
			}
			else
			{
				//Activityマネージャーを管理するマネージャー。Androidのバックキーでメニューを消しきたときはシーン管理をしているので削除を行なわない
				LinkManager.instance.RemoveSceneStack ( LinkManager.Scene.MAGAZINE_SIDE_MENU );
			}
		}

		// Snaps closed without animation when the panel's own GameObject is inactive.
		ActionClickMenu( this.rtrsMenu.gameObject.activeSelf == true ? false : true );
		return true;
	}

	/// <summary>
	/// 雑誌をクリックした時
	/// </summary>
	public void OnClickSelectMagazine( int id, int id_per_magazine )
	{
		// Tab and magazine are stored and MainActivity is located before execActivity changes
		// scenes.
		MainActivity.SetTabNoAndMagazineId( tabNo, id_per_magazine );

		GameObject MainActivityObj = GameObject.Find ("Main Camera/Canvas/Top" + "/activity_main");

		//MainActivityまでクリックしたシーンが遷移しているかもしれないので遷移前のシーンを保持しておく。
		LinkManager.Scene BeforeScene = LinkManager.instance.GetBeforeScene (false, 1);

		//雑誌に切り替え
		LinkManager.instance.execActivity( LinkManager.Scene.MAGAZINE );

		if( MainActivityObj != null )
		{
			MainActivityObj.GetComponent<MainActivity>().GoShowTabAndMagazine(true);
		}

		//サイドメニューは閉じる
		OnClickMenuClose( SideMenuFragment.SceneCloseType.NONE );

		// id is used as an index into the stored response's magazines array.
		CALLEVEL.GAManager.instance.sendEvent("010_menu_go", "zassi", sidemenuConnectRes.magazines[id].id);

		if(BeforeScene != LinkManager.Scene.NONE && !LinkManager.IsSameSceneGroup(BeforeScene, LinkManager.Scene.MAGAZINE))
		{
			LinkManager.instance.deleteActivity(BeforeScene);
		}

		if( ActOnClose != null ){
			ActOnClose();
			ActOnClose = null;
		}
	}

	//「週刊マガジン」「別冊マガジン」リンク 開閉状態
	public void OnClickSelectTab(int tabNo, bool isInit = false)
	{
		// Tab 1 shows the left tab at full height and the right at 0.95; any other value is
		// treated as tab 2. Only the inactive tab gets a click listener, and the active tab's
		// listeners are removed.
		this.tabNo = tabNo;

		if(this.tabNo == 1)
		{
			rtrsTabL.SetLocalScaleY(1.0f);
			rtrsTabR.SetLocalScaleY(0.95f);

			rtrsTabL.GetComponent<Button>().onClick.RemoveAllListeners();
			rtrsTabR.GetComponent<Button>().onClick.AddListener(()=>{
				LinkManager.DoubleClickCheck(()=>{
					CALLEVEL.GAManager.instance.sendEvent("003_gotop_betsumaga");
					OnClickSelectTab(2);	
				});
			});
		}
		else
		{
			rtrsTabL.SetLocalScaleY(0.95f);
			rtrsTabR.SetLocalScaleY(1.0f);

			rtrsTabR.GetComponent<Button>().onClick.RemoveAllListeners();
			rtrsTabL.GetComponent<Button>().onClick.AddListener(()=>{
				LinkManager.DoubleClickCheck(()=>{
					CALLEVEL.GAManager.instance.sendEvent("003_gotop_syumaga");
					OnClickSelectTab(1);
				});
			});
		}

		//リスト作成
		if( isInit == false && this.sidemenuAdapter != null )
		{
			this.sidemenuAdapter.Close (this.sidemenuCellViewData);
			this.sidemenuAdapter = null;
			
			this.sidemenuAdapter = new SideMenuAdapter();
			this.sidemenuAdapter.setMenuItems ( this.sidemenuConnectRes, this.tabNo, ref this.sidemenuCellViewData );
		}
	}

	/// <summary>
	/// Returns true when a Settings child already exists and the call is not forced; otherwise it
	/// finds or creates the prefab, activates it and returns false.
	/// </summary>
	private bool CreateSetting(bool _IsForce = false)
	{
		if (_IsForce == false)
		{
			GameObject SettingsOffset = GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset");
			if (SettingsOffset != null && SettingsOffset.transform.Find("Settings") != null)
			{
				return true;
			}
		}

		PrefabUtil.FindOrCreate<Settings>("prefab/Settings", GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset").transform).gameObject.SetActive(true);
		return false;
	}

	/// <summary>
	/// With _IsExecActivity it navigates to the SETTING scene and takes Settings from the returned
	/// Transform; otherwise it only finds or creates the prefab without a scene change.
	/// </summary>
	private void OpenSettings(bool _IsExecActivity = false)
	{
		Settings settings;
		if (_IsExecActivity)
		{
			settings = ((Transform)LinkManager.instance.execActivity(LinkManager.Scene.SETTING)).GetComponent<Settings>();
		}
		else
		{
			settings = LinkManager.instance.findOrCreatePrefab<Settings>(LinkManager.Scene.SETTING);
		}

		settings.gameObject.SetActive(true);

		settings.ExecSettingsOpen();
	}
}
